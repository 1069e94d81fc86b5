/*
 * Asks the user, in a modal dialog, whether a download should be saved as a new copy, overwrite
 * the existing one or be cancelled, and returns that choice. Show opens it over the given owner.
 * Each button stores its choice in _type and closes the window, after which Show reads the field.
 * Closing the window any other way leaves _type at the enum's default value.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Log;


namespace VeldaRel.Views.Common.Download
{
    /// <summary>
    /// DownloadCourseAskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadCourseAskWindow : Window
    {
        private CoverType _type;

        public DownloadCourseAskWindow()
        {
            InitializeComponent();


        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Any exception while creating or showing the dialog is toasted and logged, and the caller
        /// gets Cancel.
        /// </summary>
        public static CoverType Show(Window owner)
        {
            try
            {
                DownloadCourseAskWindow window = new DownloadCourseAskWindow();
                window.Owner = owner;
                window.ShowDialog();
                return window._type;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return CoverType.Cancel;
            }
        }

        #region Button Event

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
