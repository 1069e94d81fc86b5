/*
 * Asks the user how to handle a course download that would overwrite an existing one: save under a
 * new name, overwrite, or cancel. The static Show opens the window modally and, once it closes,
 * returns the choice that the pressed button stored in _type just before closing. Closing the
 * window any other way leaves _type at the enum's default value. An exception is shown as a toast,
 * logged, and reported as Cancel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 下载课件提示窗口
    /// </summary>
    public partial class DownloadCourseAskWindow : Window
    {
        private CoverType _type;

        public DownloadCourseAskWindow()
        {
            InitializeComponent();
        }

        #region 事件

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion

        /// <summary>
        /// Blocks in ShowDialog until one of the button handlers calls Close, so the value read
        /// afterwards is whatever that handler stored.
        /// </summary>
        public static CoverType Show(Window owner)
        {
            try
            {
                var window = new DownloadCourseAskWindow() { Owner = owner };
                window.ShowDialog();
                return window._type;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return CoverType.Cancel;
            }
        }

        #region Command

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            _type = CoverType.SaveAs;
            Close();
        }
        private void OnCover(object sender, RoutedEventArgs e)
        {
            _type = CoverType.Cover;
            Close();
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _type = CoverType.Cancel;
            Close();
        }

        #endregion
    }
}
