/*
 * Modal dialog that offers only a course content type choice. Show fills the fixed type list,
 * preselects the caller's type, creates _query and blocks in ShowDialog, then returns _query. OnOk
 * copies the selected type and sets Suc, and OnCancel clears it. An error while the list is being
 * filled is only logged and the dialog still opens; any other exception returns a result with Suc
 * false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Model;
using VeldaRel.Log;

namespace VeldaRel.Pages.Query
{
    public class LocalCourseQuery
    {
        public int DradarelType;
        public string DradarelTypeName;

        public bool Suc;
    }

    /// <summary>
    ///教师资源中心-备课查询
    /// </summary>
    public partial class LocalCourseQueryWindow
    {
        private LocalCourseQuery _query;

        public LocalCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var type = TypeListBox.SelectedItem as CourseContentTypeModel;
            if (type != null)
            {
                // With nothing selected, DradarelType keeps its default 0 and DradarelTypeName stays null.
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

        /// <summary>
        /// The new modifier hides Window's instance Show, so callers get this static overload,
        /// which returns the result.
        /// </summary>
        public new static LocalCourseQuery Show(Window owner, Bridger.DradarelCourseContentType type)
        {
            try
            {
                var query = new LocalCourseQueryWindow { Owner = owner };
                // This inner catch lets the dialog still open after a failure while the list is
                // being filled, possibly with an empty or partial list.
                try
                {
                    List<CourseContentTypeModel> courseContentTypeModels = new List<CourseContentTypeModel> { new CourseContentTypeModel { Name = "全部", Type = Bridger.DradarelCourseContentType.None }, new CourseContentTypeModel { Name = "微课", Type = Bridger.DradarelCourseContentType.Dradarel }, new CourseContentTypeModel { Name = "视频", Type = Bridger.DradarelCourseContentType.Video }, new CourseContentTypeModel { Name = "作业单", Type = Bridger.DradarelCourseContentType.Homework } };
                    query.TypeListBox.ItemsSource = courseContentTypeModels;
                    // When no entry has the caller's type, nothing is preselected.
                    foreach (CourseContentTypeModel courseContentTypeModel in courseContentTypeModels)
                    {
                        if (courseContentTypeModel.Type == type)
                            query.TypeListBox.SelectedItem = courseContentTypeModel;
                    }
                }
                catch(System.Exception ex)
                {
                    LogHelper.WriteException(ex);
                }
                
                // Created just before ShowDialog because OnOk and OnCancel write into it.
                query._query = new LocalCourseQuery();
                query.ShowDialog();
                return query._query;
            }
            catch (Exception ex)
            {
                Common.Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new LocalCourseQuery { Suc = false };
            }
        }
    }
}
