/*
 * Shows a modal dialog that lets the user pick a course content type and returns the choice as a
 * LocalCourseQuery. Show builds the window, fills the type list, preselects the caller's type,
 * then blocks in ShowDialog. OK copies the selected type into the query and marks it successful,
 * while Cancel marks it unsuccessful. Any exception while building or showing the window is
 * toasted and logged, and the caller then gets a fresh query with Suc false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Query
{
    /// <summary>
    /// LocalCourseQueryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocalCourseQueryWindow : Window
    {
        public LocalCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging the element wired to this handler.
            DragMove();
        }

        #region 查询数据

        /// <summary>
        /// Written by OnOk and OnCancel and returned by Show once the dialog closes.
        /// </summary>
        private LocalCourseQuery _query = new LocalCourseQuery();

        /// <summary>
        /// 确定
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            var typeModel = (CourseContentTypeModel)TypeListBox.SelectedItem;
            // With nothing selected, DradarelType and DradarelTypeName keep whatever the query already
            // holds.
            if (typeModel != null)
            {
                _query.DradarelType = (int) typeModel.Type;
                _query.DradarelTypeName = typeModel.Name;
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
        public static LocalCourseQuery Show(Window owner, DradarelCourseContentType type)
        {
            try
            {
                var w = new LocalCourseQueryWindow { Owner = owner};
                w.ConfigCourseContentType(type);
                // Each call gets a fresh query. ConfigCourseContentType only touches the list box,
                // so nothing has been written to this query before the dialog opens.
                w._query = new LocalCourseQuery();
                w.ShowDialog();
                return w._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            return new LocalCourseQuery { Suc = false };
        }

        #endregion

        /// <summary>
        /// 配置类型
        /// </summary>
        private void ConfigCourseContentType(DradarelCourseContentType type)
        {
            // The Names shown here are what OnOk copies into DradarelTypeName, so changing a label
            // here changes the text the caller receives.
            var list = new List<CourseContentTypeModel>
                           {
                               new CourseContentTypeModel { Name = "全部", Type = DradarelCourseContentType.None },
                               new CourseContentTypeModel { Name = "微课", Type = DradarelCourseContentType.Dradarel },
                               new CourseContentTypeModel { Name = "视频", Type = DradarelCourseContentType.Video },
                               new CourseContentTypeModel { Name = "作业单", Type = DradarelCourseContentType.Homework },
                           };
            TypeListBox.ItemsSource = list;
            // Preselects the caller's type, else "全部" (None), so OK always has a type to copy.
            TypeListBox.SelectedIndex = Math.Max(0, list.FindIndex(t => t.Type == type));
        }
    }
}
