/*
 * Asks the user to confirm an upload with a modal OK/Cancel window owned by the main window. Show
 * blocks until a button closes the window and returns true only when OK was pressed.
 */
using System.Windows;
using System.Windows.Input;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// UploadPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadPromptWindow : Window
    {
        private bool _suc;

        public UploadPromptWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static bool Show()
        {
            UploadPromptWindow win = new UploadPromptWindow {Owner = Application.Current.MainWindow};
            win.ShowDialog();

            // If the window is closed any other way, _suc keeps its default of false, so Show
            // reports no confirmation.
            return win._suc;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _suc = false;
            Close();
        }
    }
}
