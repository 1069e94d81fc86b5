/*
 * Provides a modal dialog version of the evaluation form. Show creates the window, runs Config,
 * blocks in ShowDialog, and then returns _commentedScore. That value is the backend's score on
 * success, 0 on cancel, and -1 when the user quits after a failed submit in repeat mode. The
 * comment template is requested on the first Loaded event only. Each backend call shows Waiting
 * and disables the window until its handler runs. Repeat mode answers failure with a retry-or-quit
 * prompt and success with a blocking message box, where otherwise toasts are used.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Messge;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 提交评价窗口
    /// </summary>
    public partial class SubmitEvaluationWindow
    {
        private readonly SubmitEvaluationViewModel _viewModel;
        /// <summary>
        /// This is the value Show returns. It stays 0 unless a successful submit or a repeat-mode
        /// quit sets it, so a window closed any other way also yields 0.
        /// </summary>
        private double _commentedScore;
        /// <summary>
        /// Ensures the template request is sent only on the first Loaded event, even if Loaded
        /// fires again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Set only through Show's initializer. It switches failure handling to a retry-or-quit
        /// prompt and success reporting to a blocking message box.
        /// </summary>
        private bool _repeatMode;
        private int _courseId;
        private int _classId;

        public SubmitEvaluationWindow()
        {
            InitializeComponent();

            _viewModel = new SubmitEvaluationViewModel();

            OkButton.DataContext = _viewModel;
            EvaluationListBox.DataContext = _viewModel;

            CommentTextBox.DataContext = _viewModel;
            CommentTextBox.MaxLength = SiteConst.MaxContentTextCount;

            CommentRemainingTextBlock.Text = "还能输入" + SiteConst.MaxContentTextCount + "字";

            Loaded += SubmitEvaluationWindow_Loaded;
        }

        private void SubmitEvaluationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;

                PostNewGetCourseCommentTemplateCommand();

            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by pressing and dragging on this element.
            DragMove();
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="onwer"></param>
        public static double Show(Window onwer,CommentMode mode, int courseId, int classId, bool repeatMode = false)
        {
            // Config runs before ShowDialog, and Loaded fires during ShowDialog, so the mode and
            // ids are in place before the template request goes out.
            var win = new SubmitEvaluationWindow{Owner = onwer,_repeatMode = repeatMode};
            win.Config(mode, courseId, classId);
            win.ShowDialog();


            // ShowDialog has returned by this point and the window is closed, but its fields can
            // still be read.
            return win._commentedScore;
        }

        /// <summary>
        /// 通过显示评价
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="courseId"></param>
        /// <param name="classId"></param>
        private void Config(CommentMode mode, int courseId, int classId)
        {
            _courseId = courseId;
            _classId = classId;
            // Unlike the embedded control, Config sends no request here. The template load waits
            // for Loaded.
            _viewModel.SetCommentMode(mode);

            //如果禁止评论 把评论模块隐藏
            if (mode == CommentMode.Forbid)
            {
                CommentBorder.Visibility = Visibility.Collapsed;
            }
        }


        private void CommentTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var count = SiteConst.MaxContentTextCount - CommentTextBox.Text.Length;
            CommentRemainingTextBlock.Text = "还能输入" + count + "字";
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var param = _viewModel.ToParams();

            param.CourseId = _courseId;
            param.AccountId = UserConfigInfos.Instance().Id;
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

            _viewModel.Set(((IList<CouresCommentTypeModel>)cmd.Model));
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
                if (_repeatMode)
                {
                    //重试还是退出
                    var result = DoubleButtonMessageBox.Show(this, cmd.GetErrorMessage() + "\r\n是否重试？", "提示", "重试", "退出");
                    // Retry only leaves the dialog open and enabled again, so the user presses OK
                    // to resend the same form.
                    if (result)
                    {
                        //重试
                    }
                    else
                    {
                        //退出
                        _commentedScore = -1;
                        Close();
                    }
                }
                else
                {
                    // Outside repeat mode a failure only toasts, and the window stays open for
                    // another attempt.
                    Toaster.Toast(this,cmd.GetErrorMessage());
                }
            }
            else
            {
                if (_repeatMode)
                {
                    MessageBox.Show("评价成功","提示");

                    // Both success branches unbox the new score from cmd.Model before closing, so
                    // Show returns it.
                    _commentedScore = (double) cmd.Model;
                    Close();
                }
                else
                {
                    Toaster.Toast("评价成功。");
                    _commentedScore = (double) cmd.Model;
                    Close();
                }



            }

        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // 0 marks a cancel for Show's caller.
            _commentedScore = 0;
            Close();
        }
    }
}
