/*
 * Modal dialog in which a teacher picks a grade and a course content type for one class and
 * subject. Show stores the class and subject ids, fills the fixed type list with the caller's type
 * preselected, creates _query and blocks in ShowDialog. The first time the window becomes visible,
 * it requests that class's grades for the subject and binds them to the grade list without
 * preselecting any grade. OnOk copies the chosen grade and type and sets Suc, and OnCancel clears
 * it. After a failed request, Waiting_OnTryLoad sends it again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Query
{
    public class SubjectCourseQuery
    {
        public int GradeId;
        public string GradeName;
        public int DradarelType;
        public string DradarelTypeName;

        public bool Suc;

        /// <summary>
        /// Returns 全部 when GradeName is null, blank or 全部. Otherwise it returns the name followed
        /// by one space, so 七年级 gives "七年级 ".
        /// </summary>
        public string GetQueryDes()
        {
            if (GradeName == "全部" || string.IsNullOrWhiteSpace(GradeName))
                return "全部";
            else
            {
                string describe = string.Empty;
                if (GradeName != "全部" && !string.IsNullOrWhiteSpace(GradeName))
                    describe+=(GradeName + " ");
                return describe;
            }
        }
    }

    /// <summary>
    /// 教师备课助手查询界面
    /// </summary>
    public partial class SubjectCourseQueryWindow
    {
        /// <summary>是否已经初始化过</summary>
        private bool _inited;

        /// <summary>
        /// Created in Show before ShowDialog and returned after the window closes; OnOk and
        /// OnCancel write its Suc flag.
        /// </summary>
        private SubjectCourseQuery _query;

        //教师备课助手-按班级查询使用的数据
        private int _classId;
        /// <summary>
        /// Both ids are set through the object initializer in Show and sent as the grade request's
        /// parameters.
        /// </summary>
        private int _subjectId;
        public SubjectCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void SubjectCourseQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited)
                return;
            // Becoming hidden never triggers the request, and _inited stops it after the first
            // show.
            if (!((Boolean)e.NewValue))
                return;

            _inited = true;

            PostNewGetGradeByClassIdCommand();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {

            // The grade list here holds GradeModel items, and an empty selection leaves GradeId at
            // 0 and GradeName null.
            var grade = GradeListBox.SelectedItem as GradeModel;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
            }
            var type = TypeListBox.SelectedItem as CourseContentTypeModel;
            if (type != null)
            {
                _query.DradarelType = (int)type.Type;
                _query.DradarelTypeName = type.Name;
            }
            _query.Suc = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            this.Close();
        }

        public new static SubjectCourseQuery Show(Window owner, int gradeId, Bridger.DradarelCourseContentType type, int classId, int subjectId)
        {
            try
            {
                // The ids are set before ShowDialog because the visibility handler that sends the
                // request runs during it. Exceptions are shown as a toast, logged, and returned as
                // Suc false.
                var query = new SubjectCourseQueryWindow { Owner = owner, _classId = classId, _subjectId = subjectId };
                //教师备课助手查询-资源类型配置
                query.CongfigCourseContentTyp(type);
                query._query = new SubjectCourseQuery();
                query.ShowDialog();

                return query._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new SubjectCourseQuery { Suc = false };
            }
        }

        #region 教师备课助手-按班级查询
        private void CongfigCourseContentTyp(Bridger.DradarelCourseContentType type)
        {
            List<CourseContentTypeModel> courseContentTypeModels = new List<CourseContentTypeModel> { new CourseContentTypeModel { Name = "全部", Type = Bridger.DradarelCourseContentType.None }, new CourseContentTypeModel { Name = "微课", Type = Bridger.DradarelCourseContentType.Dradarel }, new CourseContentTypeModel { Name = "视频", Type = Bridger.DradarelCourseContentType.Video }, new CourseContentTypeModel { Name = "作业单", Type = Bridger.DradarelCourseContentType.Homework } };
            //教师备课助手查询-资源类型配置
            TypeListBox.ItemsSource = courseContentTypeModels;
            // The caller's type is preselected, else the first entry, 全部.
            TypeListBox.SelectedIndex = System.Math.Max(0, courseContentTypeModels.FindIndex(t => t.Type == type));
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 加载列表
        /// </summary>
        private void PostNewGetGradeByClassIdCommand()
        {
            // Hidden keeps the list's layout space while the request runs.
            this.ListGrid.Visibility = Visibility.Hidden;
            this.ShowListWaiting(true, true);
            var command = new CommandOfGetGradeByClassId
            {
                UriParam = new ClassSubjectCourseParams
                {
                    ClassId = _classId,
                    SubjectId = _subjectId
                }
            };
            command.NotifyResult += GetGradeByClassId_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void GetGradeByClassId_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // On a lost connection the window closes with Suc still false, so Show reports no
                // choice.
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                // Other failures keep the waiting control visible with loading off, so the user
                // can retry through Waiting_OnTryLoad.
                this.ShowListWaiting(true, false);
                Toaster.Toast(cmd.GetErrorMessage());
                return;
            }

            this.ShowListWaiting(false);
            this.ListGrid.Visibility = Visibility.Visible;
            var list = cmd.Model as System.Collections.Generic.IList<GradeModel>;
            // If the model is not an IList of GradeModel, the as cast gives null and the grade
            // list ends up empty; no grade is preselected in either case.
            GradeListBox.ItemsSource = list;
        }
        #endregion


        /// <summary>显示列表等待图标</summary>
        /// <param name="visible"/>
        /// <param name="loading">加载中</param>
        private void ShowListWaiting(bool visible, bool? loading = null)
        {
            // A null loading value leaves the waiting control's layout state as it is.
            if (loading != null)
                this.Waiting.SetLayoutState(loading.Value);
            this.Waiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Waiting_OnTryLoad()
        {
            // Each retry builds a new command and subscribes the same result handler to it.
            PostNewGetGradeByClassIdCommand();
        }
    }
}
