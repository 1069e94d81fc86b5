/*
 * Shows a modal filter dialog for cloud courses, in which the user picks a stage, grade, subject
 * and content type and gets the picks back. Show stores the caller's earlier ids, fills the
 * content-type list and opens the window modally. The first time the window becomes visible, it
 * posts a command that fetches the teacher's stage filter tree. When that result arrives, the
 * stage list is filled and the earlier ids are selected again level by level, while selection
 * handlers reset each lower level to its first entry. OK copies the selected items into the
 * CloudCourseQuery that Show returns once the dialog closes.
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
    //Name="StageListBox"
    //Name="GradeListBox"
    //Name="SubjectListBox"
    //Name="TypeListBox"


    public partial class CloudCourseQueryWindow
    {
        /// <summary>
        /// Set the first time the window becomes visible, so later visibility changes do not fetch
        /// again; retries come only through Waiting_OnTryLoad.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// Created by Show before the dialog opens, filled by OnOk or OnCancel, and returned after
        /// ShowDialog ends.
        /// </summary>
        private CloudCourseQuery _query;

        /// <summary>
        /// Ids chosen by the caller earlier, used only to reselect matching entries once the filter
        /// data has loaded.
        /// </summary>
        private int _stageId;
        private int _gradeId;
        private int _subjectId;

        public CloudCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void CloudCourseQueryWindow_OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_inited) return;

            // e.NewValue is the new IsVisible value, so only becoming visible starts the load.
            if ((bool)e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMyCourseCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // A level with no selected item leaves its id at 0 and its name null in the query.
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
                // The content type is stored as the int value of the enum, next to its display
                // name.
                _query.DradarelType = (int)courseContentTypeModel.Type;
                _query.DradarelTypeName = courseContentTypeModel.Name;
            }
            // Suc becomes true only on this path, so closing the window any other way returns Suc
            // false.
            _query.Suc = true;
            this.Close();
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            _query.Suc = false;
            this.Close();
        }

        public static CloudCourseQuery Show(System.Windows.Window owner, int stageId, int gradeId, int subjectId, DradarelCourseContentType type)
        {
            try
            {
                CloudCourseQueryWindow wnd = new CloudCourseQueryWindow();
                wnd.Owner = owner;
                wnd._stageId = stageId;
                wnd._gradeId = gradeId;
                wnd._subjectId = subjectId;
                wnd.ConfigCourseContentType(type);
                // The query must exist before ShowDialog, because the button handlers write into
                // it while the dialog is open.
                wnd._query = new CloudCourseQuery();

                // ShowDialog blocks until the window closes, so the returned query holds whatever
                // OnOk or OnCancel wrote.
                wnd.ShowDialog();
                return wnd._query;
            }
            catch (System.Exception ex)
            {
                // Any exception while building or showing the dialog is toasted, logged and
                // reported as an unsuccessful query.
                Common.Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
                return new CloudCourseQuery() {Suc = false};
            }
        }

        private void ConfigCourseContentType(DradarelCourseContentType type)
        {
            System.Collections.Generic.List<CourseContentTypeModel> courseContentTypes = new System.Collections.Generic.List<CourseContentTypeModel>()
            {
                new CourseContentTypeModel(){Name = "全部",Type = DradarelCourseContentType.None},
                new CourseContentTypeModel(){Name = "微课",Type = DradarelCourseContentType.Dradarel},
                new CourseContentTypeModel(){Name = "视频",Type = DradarelCourseContentType.Video},
                new CourseContentTypeModel(){Name = "作业单",Type = DradarelCourseContentType.Homework}
            };

            TypeListBox.ItemsSource = courseContentTypes;
            // FindIndex gives -1 when the type is not listed, and Math.Max turns that into 0. For
            // example, Video selects index 2, while an unlisted value selects the first entry.
            TypeListBox.SelectedIndex = System.Math.Max(0, courseContentTypes.FindIndex(t => t.Type == type));
        }
        private void StageListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Each change of stage resets the grade to its first entry, which in turn resets the
            // subject through GradeListBox_OnSelectionChanged.
            GradeListBox.SelectedIndex = 0;
        }
        private void GradeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        private void PostNewGetFilterByTeacherMyCourseCommand()
        {
            // The list stays hidden and the waiting panel shows its loading state until the
            // command reports back.
            ListGrid.Visibility = System.Windows.Visibility.Collapsed;

            ShowListWaiting(true,true);

            // The current user's id is the only request parameter, and the result arrives through
            // NotifyResult.
            var cmd = new Business.CommandOfGetFilterByTeacherMyCourse() { UriParam = App.UserConfigInfos().Id };
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            Business.BusinessCommandManager.Start(cmd);
        }

        void GetFilterByStudentQuestion_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                // A lost connection closes the dialog, so Show returns Suc false. Any other
                // failure keeps the waiting panel up in its non-loading state with the error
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

            // The model is cast to a list of stage filters and converted into the level models
            // that the stage list shows.
            var result = (System.Collections.Generic.IList<Business.Model.StageFilterModel>)cmd.Model;
            var tmp = FilterConvert.ConvertTo(result);

            StageListBox.ItemsSource = tmp;
            // Index 0 is selected first so that some stage is chosen even when the earlier stage
            // id is not in the list.
            StageListBox.SelectedIndex = 0;
            // The caller's earlier choice is selected again at each level that still lists it.
            foreach (StageLevelModel stage in StageListBox.Items)
            {
                if (stage != null && stage.Id == _stageId) { StageListBox.SelectedItem = stage; break; }
            }
            // The loops must run stage, grade, subject in that order. Setting a level fires its
            // handler, which resets the next level to index 0, so a lower level reselected first
            // would be undone.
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
            // When no loading value is passed, only the visibility changes and the panel's layout
            // state is left as it was.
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
            PostNewGetFilterByTeacherMyCourseCommand();
        }

    }

    /// <summary>
    /// Result of the cloud course dialog; any field whose level had no selection keeps its default
    /// of 0 or null.
    /// </summary>
    public class CloudCourseQuery
    {
        public int StageId;
        public string StageName;

        public int GradeId;
        public string GradeName;

        public int SubjectId;
        public string SubjectName;

        public int DradarelType;
        public string DradarelTypeName;

        public bool Suc;//操作是否成功
    }
}
