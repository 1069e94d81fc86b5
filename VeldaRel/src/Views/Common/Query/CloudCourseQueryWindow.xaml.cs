/*
 * A modal filter dialog for the teacher's cloud courses, organised as stage, grade, subject and
 * content type. Show takes the caller's current choices and, when the window closes, returns the
 * CloudCourseQuery that OK or Cancel wrote. On the first visibility, the dialog requests the stage
 * filter list for the current account. When the result arrives, it fills the stage list and picks
 * the earlier choices again where they still appear. A new stage selection resets the grade list
 * to its first entry, and a new grade resets the subject list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Query
{
    public partial class CloudCourseQueryWindow
    {
        /// <summary>
        /// Set on the first visibility so the filter request is sent once, because IsVisibleChanged
        /// can fire again later.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Replaced by the instance that Show creates, and returned to the caller after ShowDialog.
        /// </summary>
        private CloudCourseQuery _query = new CloudCourseQuery();
        /// <summary>
        /// The earlier choices below are used only to select items again after loading, and are not
        /// sent with the request.
        /// </summary>
        private int _stageId;
        private int _gradeId;
        private int _subjectId;
        private DradarelCourseContentType _type;

        public CloudCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void CloudCourseQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited)
                return;
            if ((bool)e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMyCourseCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // A level with no selection leaves its query fields untouched, while Suc becomes true
            // either way.
            StageFilterModel stage = (StageFilterModel)StageListBox.SelectedItem;
            if (stage != null)
            {
                _query.StageId = stage.SchoolStageId;
                _query.StageName = stage.SchoolStageName;
            }
            GradeFilterModel grade = (GradeFilterModel)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.GradeId;
                _query.GradeName = grade.GradeName;
            }
            SubjectFilterModel subject = (SubjectFilterModel)SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.SubjectId;
                _query.SubjectName = subject.SubjectName;
            }
            CourseOrQuestionTypeFilterModel type = (CourseOrQuestionTypeFilterModel)TypeListBox.SelectedItem;
            if (type != null)
            {
                _query.DradarelType = type.TypeCode;
                _query.DradarelTypeName = type.TypeName;
            }
            _query.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so the returned query already holds what OK
        /// or Cancel set. If building or showing the window throws, the error is toasted and
        /// logged, and a query with Suc false is returned instead.
        /// </summary>
        public static CloudCourseQuery Show(Window owner, int stageId, int gradeId, int subjectId, DradarelCourseContentType type)
        {
            try
            {
                CloudCourseQueryWindow window = new CloudCourseQueryWindow
                {
                    Owner = owner,
                    _stageId = stageId, _gradeId = gradeId, _subjectId = subjectId, _type = type,
                    _query = new CloudCourseQuery()
                };
                window.ShowDialog();
                return window._query;
            }
            catch (Exception e)
            {
                Toaster.Toast(@"出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return new CloudCourseQuery { Suc = false };
            }
        }

        /// <summary>
        /// Moves the lower level back to its first entry, so that no grade is kept from the
        /// previous stage.
        /// </summary>
        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GradeListBox.SelectedIndex = 0;
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        private void PostNewGetFilterByTeacherMyCourseCommand()
        {
            // The lists stay hidden while the waiting control shows Loading, until the result
            // handler runs.
            ListGrid.Visibility = Visibility.Hidden;
            Waiting.State = LoadState.Loading;
            CommandOfGetFilterByTeacherMyCourse cmd = new CommandOfGetFilterByTeacherMyCourse
            {
                UriParam = new CloudCourseQuestionFilterParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    Type = 1
                }
            };
            // The result handler's name mentions student questions, but it is the one that fills
            // this dialog's stage list.
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetFilterByStudentQuestion_NotifyResult(Command cmd)
        {
            // A lost connection closes the dialog, and any other failure shows the error and sets
            // Repeat, which leads back to Waiting_OnTryLoad.
            if (cmd.LoadResult == LoadResult.Failed)
            {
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
                IList<StageFilterModel> model = (IList<StageFilterModel>)cmd.Model;
                StageListBox.ItemsSource = model;
                // Selecting index 0 first gives a fallback, and setting it runs
                // StageListBox_OnSelectionChanged, which resets the grade. For example, with
                // _stageId 3 and no stage 3 returned, the first stage stays selected.
                StageListBox.SelectedIndex = 0;
                // The caller's earlier choice is selected again at each level that still lists it.
                var stage = model.FirstOrDefault(t => t.SchoolStageId == _stageId);
                if (stage != null) StageListBox.SelectedItem = stage;
                // Each lower list is searched only after the level above has been set, so the
                // search matches against the items the list holds at that moment.
                var grade = GradeListBox.Items.OfType<GradeFilterModel>().FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                var subject = SubjectListBox.Items.OfType<SubjectFilterModel>().FirstOrDefault(t => t.SubjectId == _subjectId);
                if (subject != null) SubjectListBox.SelectedItem = subject;
                var type = TypeListBox.Items.OfType<CourseOrQuestionTypeFilterModel>().FirstOrDefault(t => t.TypeCode == (int)_type);
                if (type != null) TypeListBox.SelectedItem = type;
            }
        }

        private void Waiting_OnTryLoad()
        {
            PostNewGetFilterByTeacherMyCourseCommand();
        }
    }
}
