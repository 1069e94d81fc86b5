/*
 * Shows a course evaluation form inside a host view. Config must be called first: it stores the
 * course and class ids, hides the comment area when commenting is forbidden, and requests the
 * comment template, which fills SubmitEvaluationViewModel. OK builds parameters from the view
 * model and the current user and posts them. On success the returned score is raised through
 * EvaluateChanged and then Complete. Each backend call shows Waiting and disables the control
 * until its result handler runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 评价页
    /// </summary>
    public partial class SubmitEvaluationControl
    {
        /// <summary>
        /// DataContext of the OK button, the rating list and the comment box, so what the user
        /// enters there is what ToParams later reads.
        /// </summary>
        private readonly SubmitEvaluationViewModel _listModel;
        private int _courseId;
        private int _classId;
        public SubmitEvaluationControl()
        {
            InitializeComponent();

            _listModel = new SubmitEvaluationViewModel();

            OkButton.DataContext = _listModel;
            EvaluationListBox.DataContext = _listModel;

            CommentTextBox.DataContext = _listModel;
            // The typing limit and the counter text share SiteConst.MaxContentTextCount, which
            // keeps the counter in step with what the box accepts.
            CommentTextBox.MaxLength = SiteConst.MaxContentTextCount;

            CommentRemainingTextBlock.Text = "还能输入" + SiteConst.MaxContentTextCount + "字";
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        /// <summary>
        /// 通过显示评价
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="courseId"></param>
        /// <param name="classId"></param>
        public void Config(CommentMode mode,int courseId,int classId)
        {
            // OnOk reads these ids later, so Config has to run before the user can submit.
            _courseId = courseId;
            _classId = classId;

            //如果禁止评论 把评论模块隐藏
            if (mode == CommentMode.Forbid)
            {
                CommentBorder.Visibility = Visibility.Collapsed;
            }

            _listModel.SetCommentMode(mode);

            PostNewGetCourseCommentTemplateCommand();
        }

        private void CommentTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: with a limit of 200 and 15 characters typed, the counter shows 185.
            var count = SiteConst.MaxContentTextCount - CommentTextBox.Text.Length;
            CommentRemainingTextBlock.Text = "还能输入" + count + "字";
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var param = _listModel.ToParams();

            param.CourseId = _courseId;
            param.AccountId = UserConfigInfos.Instance().Id;
            // Teachers send type code 1 and every other user type sends 2.
            param.TypeCode = UserConfigInfos.Instance().UserType ==
                             UserType.Teacher
                ? 1
                : 2;
            param.SourceCode = _classId;
            PostNewAddCourseCommentDetialCommand(param);
        }

        private void PostNewGetCourseCommentTemplateCommand()
        {
            Waiting.Visibility = Visibility.Visible;
            IsEnabled = false;
            var cmd = new CommandOfGetCourseCommentTemplate();
            cmd.NotifyResult += GetCourseCommentTemplate_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCourseCommentTemplate_NotifyResult(Business.Cmd.Command cmd)
        {
            Waiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(cmd.GetErrorMessage());
                return;
            }

            // The cast assumes this command's Model holds the list of comment types.
            _listModel.Set(((IList<CouresCommentTypeModel>)cmd.Model));
        }



        private void PostNewAddCourseCommentDetialCommand(CourseCommentParams param)
        {
            Waiting.Visibility = Visibility.Visible;
            IsEnabled = false;
            var cmd = new CommandOfAddCourseCommentDetial
            {
                DeliveryParam = param
            };
            cmd.NotifyResult += AddCourseCommentDetial_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddCourseCommentDetial_NotifyResult(Business.Cmd.Command cmd)
        {
            Waiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(cmd.GetErrorMessage());
                return;
            }

            Toaster.Toast("评价成功。");
            // cmd.Model is unboxed as a double rating. EvaluateChanged fires before Complete, so
            // listeners get the score before completion is handled.
            OnEvaluateChanged((double)cmd.Model);
            OnComplete();

        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel raises only Complete, so no rating reaches EvaluateChanged listeners.
            OnComplete();
        }


        public event EvaluateChangedEventHandle EvaluateChanged;

        protected virtual void OnEvaluateChanged(double rating)
        {
            EvaluateChanged?.Invoke(rating);
        }
    }
}
