/*
 * Modal dialog in which a teacher picks a grade, a subject and a course content type for one
 * class, and gets that choice back. Show stores the caller's current ids, fills the fixed type
 * list and blocks in ShowDialog. The first time the window becomes visible, it sends a background
 * request for the class's grade and subject filter. The result handler fills the grade list and
 * selects the caller's grade and subject again. OnOk copies the selected items into _query and
 * marks it confirmed, OnCancel marks it not confirmed, and Show returns _query once the window
 * closes.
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
    //Name="GradeListBox"
    //Name="SubjectListBox"
    //Name="TypeListBox"

    public partial class ClassCourseQueryWindow
    {
        /// <summary>
        /// Created in Show before ShowDialog because OnOk, OnCancel and the handlers that run
        /// during the dialog all write into it; Show returns it after the window closes.
        /// </summary>
        private ClassCourseQuery _query;

        /// <summary>
        /// The caller's previous choices. The ids are used only to select matching items once the
        /// lists are filled, _type preselects the content type, and _classId goes into the filter
        /// request.
        /// </summary>
        private int _gradeId;
        private int _subjectId;
        private DradarelCourseContentType _type;
        private int _classId;

        /// <summary>
        /// IsVisibleChanged fires on every show and hide, so this flag limits the filter request to
        /// the first time the window becomes visible.
        /// </summary>
        private bool _inited;

        public ClassCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// A list with nothing selected leaves its id at 0 and its name null, yet Suc is still set
        /// to true.
        /// </summary>
        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            GradeLevelModel gradeLevel = (GradeLevelModel)GradeListBox.SelectedItem;
            if (gradeLevel != null)
            {
                _query.GradeId = gradeLevel.Id;
                _query.GradeName = gradeLevel.Name;
            }
            SubjectLevelModel subjectLevel = (SubjectLevelModel)SubjectListBox.SelectedItem;
            if (subjectLevel != null)
            {
                _query.SubjectId = subjectLevel.Id;
                _query.SubjectName = subjectLevel.Name;
            }
            CourseContentTypeModel courseContentTypeModel = (CourseContentTypeModel)TypeListBox.SelectedItem;
            if (courseContentTypeModel != null)
            {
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

        /// <summary>
        /// Every field is set before ShowDialog because the visibility handler, which runs inside
        /// ShowDialog, reads _classId, _gradeId and _subjectId. Any exception is shown as a toast,
        /// logged, and turned into a result with Suc false.
        /// </summary>
        public static ClassCourseQuery Show(System.Windows.Window owner, int gradeId, int subjectId, DradarelCourseContentType type,int classId)
        {
            try
            {
                ClassCourseQueryWindow wnd = new ClassCourseQueryWindow();
                wnd.Owner = owner;
                wnd._gradeId = gradeId;
                wnd._subjectId = subjectId;
                wnd._type = type;
                wnd._classId = classId;

                // This must come after _type is assigned, because the preselection reads it.
                wnd.ConfigCourseContentType();
                wnd._query = new ClassCourseQuery();

                wnd.ShowDialog();
                return wnd._query;
            }
            catch (System.Exception ex)
            {
                Common.Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
                return new ClassCourseQuery() { Suc = false };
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
            // FindIndex returns -1 when no entry has the caller's type, and Max turns that into 0.
            // For example, with -1 the first entry, 全部, is selected; with Video it is index 2.
            TypeListBox.SelectedIndex = System.Math.Max(0, courseContentTypes.FindIndex(t => t.Type == _type));
        }

        private void PostNewGetFilterByTeacherMyClassCommand()
        {
            // The lists stay collapsed while the request runs, so nothing can be chosen from stale
            // items.
            ListGrid.Visibility = System.Windows.Visibility.Collapsed;

            ShowListWaiting(true, true);

            // The request is filtered by the logged-in account and the class passed to Show.
            var cmd = new Business.CommandOfGetFilterByTeacherMyClass() { UriParam = new Business.Params.ClassFilterParams() { AccountId = App.UserConfigInfos().Id, ClassId = _classId } };
            cmd.NotifyResult += GetFilterByTeacherMyClass_NotifyResult;
            Business.BusinessCommandManager.Start(cmd);
        }

        void GetFilterByTeacherMyClass_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                // On a lost connection the window closes with _query.Suc still false, so Show
                // reports that no choice was made.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                {
                    // On any other failure, the waiting control stays visible with its loading
                    // state off and the error is shown; Waiting_OnTryLoad sends the request again.
                    ShowListWaiting(true, false);
                    Common.Toaster.Toast(cmd.GetErrorMessage());
                }
                return;
            }

            ShowListWaiting(false);

            ListGrid.Visibility = System.Windows.Visibility.Visible;

            var result = (System.Collections.Generic.IList<Business.Model.GradeFilterModel>)cmd.Model;
            var tmp = FilterConvert.ConvertTo(result);

            GradeListBox.ItemsSource = tmp;
            // The first grade is selected before the search, so it stays selected when no grade
            // has _gradeId.
            GradeListBox.SelectedIndex = 0;
            foreach (GradeLevelModel grade in GradeListBox.Items)
            {
                if (grade != null && grade.Id == _gradeId) { GradeListBox.SelectedItem = grade; break; }
            }
            // The subject is matched only after the grade is settled, because
            // GradeListBox_OnSelectionChanged sets the subject back to index 0 whenever the grade
            // changes.
            SubjectListBox.SelectedIndex = 0;
            foreach (SubjectLevelModel subject in SubjectListBox.Items)
            {
                if (subject != null && subject.Id == _subjectId) { SubjectListBox.SelectedItem = subject; break; }
            }
        }

        /// <summary>
        /// A null loading value leaves the waiting control's layout state as it is. True shows it
        /// as loading, and false is passed after a failed request.
        /// </summary>
        private void ShowListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                Waiting.SetLayoutState(loading.Value);
            }
            Waiting.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }


        private void ClassCourseQueryWindow_OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_inited) return;

            // Becoming hidden does nothing, and neither does any visibility change after the first
            // show, because of _inited.
            if ((bool)e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMyClassCommand();
            }
        }


        private void Waiting_OnTryLoad()
        {
            PostNewGetFilterByTeacherMyClassCommand();
        }


        /// <summary>
        /// A change of grade moves the subject back to its first entry, so it does not keep an
        /// index from the previous grade.
        /// </summary>
        private void GradeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// The result Show returns. In this window Suc becomes true only in OnOk, and StageId and
    /// StageName are never assigned.
    /// </summary>
    public class ClassCourseQuery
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
