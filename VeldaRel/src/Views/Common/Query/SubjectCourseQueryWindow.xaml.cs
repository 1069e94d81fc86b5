/*
 * Shows a modal dialog for choosing a grade and a course or question type within one class and
 * subject, and returns the choice as a SubjectCourseQuery. Show stores the caller's previous
 * grade, type, class, subject, study status and grade-lock flag. The first time the dialog becomes
 * visible, it requests the grade list for that class, subject, study status and the current user.
 * Choosing a grade resets the type list to its first entry, and OK copies both selections into the
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using ListBox = System.Windows.Controls.ListBox;
using ItemCollection = System.Windows.Controls.ItemCollection;


namespace VeldaRel.Views.Common.Query
{
    /// <summary>
    /// SubjectCourseQueryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubjectCourseQueryWindow : Window
    {
        private bool _inited;
        private int _classId;
        private int _subjectId;
        private int _gradeId;
        private StudyStatus _studyStatus;
        private DradarelCourseContentType _type;
        /// <summary>
        /// When true, the grade list is cut down to the caller's grade alone, so the user can only
        /// vary the type.
        /// </summary>
        private bool _isSelectedGrade;

        public SubjectCourseQueryWindow()
        {
            InitializeComponent();
        }
        
        private void SubjectCourseQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Guards against IsVisibleChanged firing again on hide or a later show, so the grade
            // request is sent once per window.
            if(_inited) return;
            if ((bool) e.NewValue)
            {
                _inited = true;
                PostNewGetGradeByClassIdCommand();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region 查询数据

        private SubjectCourseQuery _query = new SubjectCourseQuery();

        /// <summary>
        /// 确定
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each field is written only when its list has a selection. Otherwise the query keeps
            // the defaults of the SubjectCourseQuery that Show created, not the ids passed to
            // Show.
            var gradeModel = (GradeFilterOfSubjectModel)GradeListBox.SelectedItem;
            if (gradeModel != null)
            {
                _query.GradeId = gradeModel.GradeId;
                _query.GradeName = gradeModel.GradeName;
            }

            var typeModel = (CourseOrQuestionTypeFilterModel)TypeListBox.SelectedItem;
            if (typeModel != null)
            {
                _query.DradarelType = typeModel.TypeCode;
                _query.DradarelTypeName = typeModel.TypeName;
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
        public static SubjectCourseQuery Show(Window owner, int gradeId, DradarelCourseContentType type, 
            int classId, int subjectId, StudyStatus studyStatus, bool isSelectedGrade = false)
        {
            try
            {
                var w = new SubjectCourseQueryWindow { Owner = owner, 
                    _gradeId = gradeId, _type = type, _classId = classId, _subjectId = subjectId, _studyStatus = studyStatus, _isSelectedGrade = isSelectedGrade, _query = new SubjectCourseQuery() };
                w.ShowDialog();
                return w._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            return new SubjectCourseQuery { Suc = false };
        }

        #endregion

        private void GradeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs both when the user picks a grade and when GetGradeByClassId_NotifyResult sets
            // SelectedIndex or SelectedItem, so the type selection is reset before the caller's
            // type is looked up.
            TypeListBox.SelectedIndex = 0;
        }

        #region 学科筛选

        /// <summary>
        /// 发出命名-获取课程适用学段-注学科
        /// </summary>
        private void PostNewGetGradeByClassIdCommand()
        {
            ListGrid.Visibility = Visibility.Hidden;
            Waiting.State = LoadState.Loading;

            var cmd = new CommandOfGetGradeByClassId
            {
                UriParam = new ClassSubjectCourseParams
                {
                    ClassId = _classId,
                    SubjectId = _subjectId,
                    StudyStatus = (int) _studyStatus, 
                    StudentId = UserConfigInfos.Instance().Id
                }
            };
            // Each call builds and subscribes a fresh command, so a retry does not reuse a
            // finished one.
            cmd.NotifyResult += GetGradeByClassId_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 响应-获取课程适用学段-注学科
        /// </summary>
        private void GetGradeByClassId_NotifyResult(Business.Cmd.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    // A disconnected failure closes the dialog without touching Suc. Other
                    // failures show the retry state and the error text.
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
                var list = (IList<GradeFilterOfSubjectModel>) cmd.Model;
                if (_isSelectedGrade)
                {
                    var s = list.FirstOrDefault(n => n.GradeId == _gradeId);
                    // For example, grades 7, 8 and 9 with _gradeId 8 become just [8]. With
                    // _gradeId 5 the list becomes empty, nothing can be selected, and OK leaves
                    // the grade fields at the new query's defaults.
                    list = s == null ? new List<GradeFilterOfSubjectModel>() : new List<GradeFilterOfSubjectModel>(new[]{s});
                }
                GradeListBox.ItemsSource = list;
                // The first grade is the default and is replaced below when the caller's grade is
                // present.
                GradeListBox.SelectedIndex = 0;
                // The caller's earlier choice is selected again at each level that still lists it.
                var grade = list.FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                // Looked up only after the grade is set, because that selection change resets the
                // type list to index 0 and would undo an earlier type choice.
                var type = TypeListBox.Items.OfType<CourseOrQuestionTypeFilterModel>().FirstOrDefault(t => t.TypeCode == (int)_type);
                if (type != null) TypeListBox.SelectedItem = type;
            }
        }

        private void Waiting_OnTryLoad()
        {
            PostNewGetGradeByClassIdCommand();
        }

        #endregion

    }
}
