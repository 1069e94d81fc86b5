/*
 * Shows a modal filter dialog for school courses, in which the user picks a school, stage, grade,
 * subject and content type and gets the picks back. Show stores the caller's earlier ids and
 * content type, fills the type list and opens the window modally. On first becoming visible, the
 * window posts a command for the teacher's school filter tree. When the result arrives, the school
 * list is filled and the earlier ids are reselected from the school level down, while selection
 * handlers reset each lower level to its first entry. OK copies the selections into the
 * SchoolCourseQuery that is returned after the dialog closes.
 */
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business.Model;

namespace VeldaRel.Pages.Query
{
    //Name="TitleTextBlock"
    //Name="OkButton"
    //Name="CancelButton"
    //Name="Waiting"
    //Name="ListGrid"
    //Name="SchoolListBox"
    //Name="StageListBox"
    //Name="GradeListBox"
    //Name="SubjectListBox"
    //Name="TypeListBox"

    public partial class SchoolCourseQueryWindow
    {
        /// <summary>
        /// Guards the load so it runs only the first time the window becomes visible; later
        /// attempts come from Waiting_OnTryLoad.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// Created in Show before ShowDialog and returned after it. Suc is set true only by OnOk,
        /// so closing the window any other way returns Suc false.
        /// </summary>
        private SchoolCourseQuery _query;

        /// <summary>
        /// Stored by Show before ConfigCourseContentType runs, because that method reads it to
        /// preselect the type.
        /// </summary>
        private DradarelCourseContentType _type;

        /// <summary>
        /// The caller's earlier ids, used only to reselect matching entries after the filter data
        /// loads.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private int _subjectId;

        public SchoolCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void SchoolCourseQueryWindow_OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_inited) return;

            if ((bool)e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMySchoolCourseCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each level with no selected item keeps its id at 0 and its name null in the query.
            SchoolLevelModel schoolLevel = (SchoolLevelModel) SchoolListBox.SelectedItem;
            if (schoolLevel != null)
            {
                _query.SchoolId = schoolLevel.Id;
                _query.SchoolName = schoolLevel.Name;
            }
            StageLevelModel stageLevel = (StageLevelModel) StageListBox.SelectedItem;
            if (stageLevel != null)
            {
                _query.StageId = stageLevel.Id;
                _query.StageName = stageLevel.Name;
            }
            GradeLevelModel gradeLevel = (GradeLevelModel) GradeListBox.SelectedItem;
            if (gradeLevel != null)
            {
                _query.GradeId = gradeLevel.Id;
                _query.GradeName = gradeLevel.Name;
            }
            SubjectLevelModel subjectLevel = (SubjectLevelModel) SubjectListBox.SelectedItem;
            if (subjectLevel != null)
            {
                _query.SubjectId = subjectLevel.Id;
                _query.SubjectName = subjectLevel.Name;
            }
            CourseContentTypeModel courseContentTypeModel = (CourseContentTypeModel)TypeListBox.SelectedItem;
            if (courseContentTypeModel != null)
            {
                // The content type is stored as the enum's int value together with its display
                // name.
                _query.DradarelType = (int)courseContentTypeModel.Type;
                _query.DradarelTypeName = courseContentTypeModel.Name;
            }
            _query.Suc = true;
            this.Close();
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            _query.Suc = false;
            this.Close();
        }

        public static SchoolCourseQuery Show(System.Windows.Window owner,int schoolId, int stageId, int gradeId, int subjectId, DradarelCourseContentType type)
        {
            try
            {
                SchoolCourseQueryWindow wnd = new SchoolCourseQueryWindow();
                wnd.Owner = owner;
                // _type must be set before ConfigCourseContentType is called, since that method
                // reads it.
                wnd._type = type;
                wnd._schoolId = schoolId;
                wnd._stageId = stageId;
                wnd._gradeId = gradeId;
                wnd._subjectId = subjectId;
                wnd.ConfigCourseContentType();
                wnd._query = new SchoolCourseQuery();

                // ShowDialog blocks until the window closes, so the returned query holds what OnOk
                // or OnCancel wrote.
                wnd.ShowDialog();
                return wnd._query;
            }
            catch (System.Exception ex)
            {
                // Exceptions while building or showing the dialog are toasted, logged and reported
                // as an unsuccessful query.
                Common.Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
                return new SchoolCourseQuery() { Suc = false };
            }
        }

        private void ConfigCourseContentType()
        {
            var courseContentTypes = new System.Collections.Generic.List<CourseContentTypeModel>()
            {
                new CourseContentTypeModel(){Name = "全部",Type = DradarelCourseContentType.None},
                new CourseContentTypeModel(){Name = "微课",Type = DradarelCourseContentType.Dradarel},
                new CourseContentTypeModel(){Name = "视频",Type = DradarelCourseContentType.Video},
                new CourseContentTypeModel(){Name = "作业单",Type = DradarelCourseContentType.Homework}
            };

            TypeListBox.ItemsSource = courseContentTypes;
            // FindIndex returns -1 for a type not in the list, and Math.Max turns that into 0. For
            // example, Homework selects index 3, while an unlisted type selects the first entry.
            TypeListBox.SelectedIndex = System.Math.Max(0, courseContentTypes.FindIndex(t => t.Type == _type));
        }

        private void SchoolListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A new school resets the stage to its first entry, which cascades through the stage
            // and grade handlers to reset grade and subject as well.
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

        private void PostNewGetFilterByTeacherMySchoolCourseCommand()
        {
            // The list stays hidden and the waiting panel shows its loading state until the
            // command answers.
            ListGrid.Visibility = System.Windows.Visibility.Collapsed;

            ShowListWaiting(true, true);

            // The request carries the current user's id as AccountId and a fixed Type of 1; the
            // result comes back through NotifyResult.
            var cmd = new Business.CommandOfGetFilterByTeacherMySchoolCourse() { UriParam = new Business.Params.SchoolResourceQueryParams() { AccountId = App.UserConfigInfos().Id, Type = 1 } };
            cmd.NotifyResult += GetFilterByTeacherMySchoolCourse_NotifyResult;
            Business.BusinessCommandManager.Start(cmd);
        }

        void GetFilterByTeacherMySchoolCourse_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                // A dropped connection closes the dialog, so Show returns Suc false. Any other
                // failure leaves the waiting panel visible in its non-loading state with the error
                // toasted, so the user can retry.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                {
                    ShowListWaiting(true, false);
                    Common.Toaster.Toast(cmd.GetErrorMessage());
                }
                return;
            }
            ShowListWaiting(false);

            ListGrid.Visibility = System.Windows.Visibility.Visible;

            // The model is cast to a list of school filters and converted into the level models
            // bound to the school list.
            var result = (System.Collections.Generic.IList<Business.Model.SchoolFilterModel>)cmd.Model;
            var tmp = FilterConvert.ConvertTo(result);

            SchoolListBox.ItemsSource = tmp;
            // Index 0 is chosen first so that a school is selected even if the earlier school id
            // is not listed.
            SchoolListBox.SelectedIndex = 0;
            // The caller's earlier choice is selected again at each level that still lists it.
            foreach (SchoolLevelModel school in SchoolListBox.Items)
            {
                if (school != null && school.Id == _schoolId) { SchoolListBox.SelectedItem = school; break; }
            }
            // The order school, stage, grade, subject matters. Each reselection fires a handler
            // that resets the next level to index 0, so a lower level set before a higher one
            // would be reset again.
            foreach (StageLevelModel stage in StageListBox.Items)
            {
                if (stage != null && stage.Id == _stageId) { StageListBox.SelectedItem = stage; break; }
            }
            foreach (GradeLevelModel grade in GradeListBox.Items)
            {
                if (grade != null && grade.Id == _gradeId) { GradeListBox.SelectedItem = grade; break; }
            }
            foreach (SubjectLevelModel subject in SubjectListBox.Items)
            {
                if (subject != null && subject.Id == _subjectId) { SubjectListBox.SelectedItem = subject; break; }
            }
        }

        private void ShowListWaiting(bool visible, bool? loading = null)
        {
            // With no loading value only the visibility changes, and the panel's layout state is
            // left as it was.
            if (loading != null)
            {
                Waiting.SetLayoutState(loading.Value);
            }
            Waiting.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }


        /// <summary>
        /// Raised by the waiting panel to post the load command again after a failure.
        /// </summary>
        private void Waiting_OnTryLoad()
        {
            PostNewGetFilterByTeacherMySchoolCourseCommand();
        }

    }

    /// <summary>
    /// The school, stage, grade and subject fields and Suc that OnOk writes come from
    /// PlanDesignQuery; this class adds only the content type and its name.
    /// </summary>
    public class SchoolCourseQuery : PlanDesignQuery
    {
        public int DradarelType;
        public string DradarelTypeName;
    }

}
