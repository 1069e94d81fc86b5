/*
 * Modal confirmation dialog owned by the main window; Show returns true only when OK is pressed.
 */
using System.Windows;
using System.Windows.Input;

namespace VeldaRel.Views.Common.Upload
{
    /// <summary>
    /// UploadPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadPromptWindow
    {
        /// <summary>
        /// Starts false, so closing the window any way other than OK counts as a refusal.
        /// </summary>
        private bool _suc;

        public UploadPromptWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当按下左键移动窗体
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static bool Show()
        {
            UploadPromptWindow m = new UploadPromptWindow() { Owner = Application.Current.MainWindow };
            m.ShowDialog();
            // Read after ShowDialog returns, when OnOk or OnCancel has already set the value.
            return m._suc;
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
