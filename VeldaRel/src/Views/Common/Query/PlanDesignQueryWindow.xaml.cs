/*
 * Shows a modal dialog for choosing a school, stage, grade and subject, and returns the choice as
 * a PlanDesignQuery. Show stores the caller's previous ids and opens the dialog, which requests
 * the four-level filter tree for the current account the first time it becomes visible. When the
 * result arrives, the school list is filled and a school is selected. Each selection change resets
 * the next list down to its first entry, so one choice ripples through stage, grade and subject.
 * OK then copies whatever is selected at each level into the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Query
{
    /// <summary>
    /// PlanDesignQueryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlanDesignQueryWindow : Window
    {
        /// <summary>
        /// Set once the filter request has been sent, because IsVisibleChanged also fires on hide
        /// and on any later show.
        /// </summary>
        private bool _inited;

        public PlanDesignQueryWindow()
        {
            InitializeComponent();
        }
        
        private void PlanDesignQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(_inited) return;
            // NewValue is true only when the window turns visible, so the request waits until the
            // dialog is actually shown.
            if ((bool) e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMySchoolCourseCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region 查询数据

        private PlanDesignQuery _query = new PlanDesignQuery();
        /// <summary>
        /// These hold the caller's previous choice and are used only to reselect list entries after
        /// loading. OnOk never reads them, so a level with no selection leaves the query's default
        /// value rather than this id.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private int _subjectId;

        /// <summary>
        /// 确定
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            var schoolModel = (SchoolFilterModel)SchoolListBox.SelectedItem;
            if (schoolModel != null)
            {
                _query.SchoolId = schoolModel.SchoolId;
                _query.SchoolName = schoolModel.SchoolName;
            }

            var stageModel = (StageFilterModel)StageListBox.SelectedItem;
            if (stageModel != null)
            {
                _query.StageId = stageModel.SchoolStageId;
                _query.StageName = stageModel.SchoolStageName;
            }

            var gradeModel = (GradeFilterModel)GradeListBox.SelectedItem;
            if (gradeModel != null)
            {
                _query.GradeId = gradeModel.GradeId;
                _query.GradeName = gradeModel.GradeName;
            }

            var subjectModel = (SubjectFilterModel)SubjectListBox.SelectedItem;
            if (subjectModel != null)
            {
                _query.SubjectId = subjectModel.SubjectId;
                _query.SubjectName = subjectModel.SubjectName;
            }

            _query.Suc = true;
            Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        /// <summary>
        /// 显示
        /// </summary>
        public static PlanDesignQuery Show(Window owner, int schoolId, int stageId, int gradeId, int subjectId)
        {
            try
            {
                var w = new PlanDesignQueryWindow { Owner = owner, _schoolId = schoolId, _stageId = stageId, _gradeId = gradeId, _subjectId = subjectId, _query = new PlanDesignQuery()};
                w.ShowDialog();
                return w._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            return new PlanDesignQuery { Suc = false };
        }

        #endregion

        private void SchoolListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Picking a school selects its first stage. That change fires
            // StageListBox_OnSelectionChanged, which selects the first grade, and so on down to
            // the subject list.
            StageListBox.SelectedIndex = 0;
        }

        private void StageListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            GradeListBox.SelectedIndex = 0;
        }

        private void GradeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        #region 学科筛选

        /// <summary>
        /// 发出命名-获取4级筛选目录
        /// </summary>
        private void PostNewGetFilterByTeacherMySchoolCourseCommand()
        {
            ListGrid.Visibility = Visibility.Hidden;
            Waiting.State = LoadState.Loading;

            var cmd = new CommandOfGetFilterByTeacherMySchoolCourse
                          {
                              UriParam = new SchoolResourceQueryParams
                                             {
                                                 AccountId = UserConfigInfos.Instance().Id, 
                                                 Type = 2
                                             }
                          };
            cmd.NotifyResult += GetFilterByTeacherMySchoolCourse_NotifyResult;
            // A new command is built and subscribed on every call, so each retry from
            // Waiting_OnTryLoad gets its own result handler.
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 响应-获取4级筛选目录
        /// </summary>
        private void GetFilterByTeacherMySchoolCourse_NotifyResult(Business.Cmd.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // When disconnected, the dialog simply closes and leaves the query's Suc as
                // constructed. Other failures show the retry state and the error text.
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    Waiting.State = LoadState.Repeat;
                    Toaster.Toast(cmd.GetErrorMessage());
                }
            }
            else
            {
                Waiting.State = LoadState.Complete;
                ListGrid.Visibility = Visibility.Visible;
                var user = (IList<SchoolFilterModel>) cmd.Model;
                SchoolListBox.ItemsSource = user;
                // The first school is the default; it is overridden just below if the caller's
                // school is still in the list.
                SchoolListBox.SelectedIndex = 0;
                // The caller's earlier choice is selected again at each level that still lists it.
                var school = user.FirstOrDefault(t => t.SchoolId == _schoolId);
                if (school != null) SchoolListBox.SelectedItem = school;
                // Each lookup reads a list's Items right after the level above was set, so it
                // depends on that list already holding the entries of the newly selected parent.
                // The order school, stage, grade, subject matters, because setting a higher level
                // later would reset the lower selections to index 0 through the cascade.
                var stage = StageListBox.Items.OfType<StageFilterModel>().FirstOrDefault(t => t.SchoolStageId == _stageId);
                if (stage != null) StageListBox.SelectedItem = stage;
                var grade = GradeListBox.Items.OfType<GradeFilterModel>().FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                var subject = SubjectListBox.Items.OfType<SubjectFilterModel>().FirstOrDefault(t => t.SubjectId == _subjectId);
                if (subject != null) SubjectListBox.SelectedItem = subject;
            }
        }

        private void Waiting_OnTryLoad()
        {
            // Sends the request again when the Waiting control asks to retry after a failure left
            // it in the Repeat state.
            PostNewGetFilterByTeacherMySchoolCourseCommand();
        }

        #endregion

    }
}
