/*
 * A modal prompt that asks how to handle a download: save as, overwrite (Cover) or cancel. Show
 * opens it over the main window and blocks; each button stores its choice in _type and closes, and
 * Show then returns that stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Views.Common.Download;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// DownloadPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadPromptWindow : Window
    {
        private CoverType _type;

        public DownloadPromptWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user drag the window by the element that raises this event.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Blocks until the dialog closes. If it is closed without pressing a button, the default
        /// CoverType value is returned.
        /// </summary>
        public static CoverType Show()
        {
            var window = new DownloadPromptWindow(){Owner = Application.Current.MainWindow};
            window.ShowDialog();
            // Read only after ShowDialog returns, so it holds whatever the pressed button set
            // before closing.
            return window._type;
        }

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
    }
}
