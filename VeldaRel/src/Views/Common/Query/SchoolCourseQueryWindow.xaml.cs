/*
 * A modal filter dialog for school courses, organised as school, stage, grade, subject and content
 * type. Show opens it with the caller's current choices and returns a SchoolCourseQuery after the
 * window closes. The first visibility sends one request for the school filter list for the current
 * account. When the result arrives, the school list is filled and each lower level is searched for
 * the earlier choice. Each selection change resets the next level down to its first entry, from
 * school down to type. OK writes the selected items into the query, and Cancel clears Suc.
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
    public partial class SchoolCourseQueryWindow
    {
        /// <summary>
        /// Guards the load so that it starts only the first time the window becomes visible.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Show replaces this with a fresh instance, and that instance is the one returned.
        /// </summary>
        private SchoolCourseQuery _query = new SchoolCourseQuery();
        /// <summary>
        /// The earlier choices from here down are used only to pick items again after loading, and
        /// none of them is put in the request.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private int _subjectId;
        private DradarelCourseContentType _type;

        public SchoolCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void SchoolCourseQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited)
                return;
            if ((bool)e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMySchoolCourseCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each level is copied only when it has a selection, and Suc is set to true even when
            // some levels are empty.
            SchoolFilterModel school = (SchoolFilterModel) SchoolListBox.SelectedItem;
            if (school != null)
            {
                _query.SchoolId = school.SchoolId;
                _query.SchoolName = school.SchoolName;
            }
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
        /// ShowDialog blocks until the window closes, so the returned query reflects OK or Cancel.
        /// On any exception, the error is toasted and logged, and a query with Suc false is
        /// returned.
        /// </summary>
        public static SchoolCourseQuery Show(Window owner, int schoolId, int stageId, int gradeId, int subjectId, DradarelCourseContentType type)
        {
            try
            {
                SchoolCourseQueryWindow window = new SchoolCourseQueryWindow
                {
                    Owner = owner,
                    _schoolId = schoolId, _stageId = stageId, _gradeId = gradeId, _subjectId = subjectId, _type = type,
                    _query = new SchoolCourseQuery()
                };
                window.ShowDialog();
                return window._query;
            }
            catch (Exception e)
            {
                Toaster.Toast(@"出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return new SchoolCourseQuery{Suc = false};
            }
        }

        /// <summary>
        /// Together with the handlers below, this forms a chain: one change here resets the stage,
        /// which resets the grade, which resets the subject, which resets the type.
        /// </summary>
        private void SchoolListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StageListBox.SelectedIndex = 0;
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GradeListBox.SelectedIndex = 0;
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        private void SubjectListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeListBox.SelectedIndex = 0;
        }

        private void PostNewGetFilterByTeacherMySchoolCourseCommand()
        {
            // The lists are hidden while the waiting control shows Loading, and only a successful
            // result shows them again.
            ListGrid.Visibility = Visibility.Hidden;
            Waiting.State = LoadState.Loading;
            CommandOfGetFilterByTeacherMySchoolCourse cmd = new CommandOfGetFilterByTeacherMySchoolCourse
            {
                UriParam = new SchoolResourceQueryParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    Type = 1
                }
            };
            cmd.NotifyResult += GetFilterByTeacherMySchoolCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A lost connection closes the dialog, while any other failure shows the error message and
        /// sets Repeat so that Waiting_OnTryLoad can send the request again.
        /// </summary>
        private void GetFilterByTeacherMySchoolCourse_NotifyResult(Command cmd)
        {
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
                // Assumes the command's model is a list of schools, and the cast fails if it is a
                // different type.
                IList<SchoolFilterModel> model = (IList<SchoolFilterModel>)cmd.Model;
                SchoolListBox.ItemsSource = model;
                // Index 0 is selected first, which starts the chain of resets down to the type
                // list; a matching _schoolId then replaces it. For example, with _schoolId 12 and
                // no school 12 returned, the first school stays selected.
                SchoolListBox.SelectedIndex = 0;
                // The caller's earlier choice is selected again at each level that still lists it.
                var school = model.FirstOrDefault(t => t.SchoolId == _schoolId);
                if (school != null) SchoolListBox.SelectedItem = school;
                // Each level is searched only after the one above is set, so the search covers the
                // items present at that point.
                var stage = StageListBox.Items.OfType<StageFilterModel>().FirstOrDefault(t => t.SchoolStageId == _stageId);
                if (stage != null) StageListBox.SelectedItem = stage;
                var grade = GradeListBox.Items.OfType<GradeFilterModel>().FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                var subject = SubjectListBox.Items.OfType<SubjectFilterModel>().FirstOrDefault(t => t.SubjectId == _subjectId);
                if (subject != null) SubjectListBox.SelectedItem = subject;
                // Type codes are compared with the enum value cast to int.
                var type = TypeListBox.Items.OfType<CourseOrQuestionTypeFilterModel>().FirstOrDefault(t => t.TypeCode == (int)_type);
                if (type != null) TypeListBox.SelectedItem = type;
            }
        }

        private void Waiting_OnTryLoad()
        {
            PostNewGetFilterByTeacherMySchoolCourseCommand();
        }
    }
}
