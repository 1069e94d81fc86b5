/*
 * Modal draggable dialog offering New, OK and Cancel. Show sets the owner, caption and message,
 * blocks in ShowDialog until a button stores its code and closes the window, then returns that
 * code.
 */
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// AskActivityResumeMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class AskActivityResumeMessageBox : Window
    {
        public AskActivityResumeMessageBox()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Starts at 0, so a window closed any other way reads as OK.
        /// </summary>
        private int _ret;//1-新建，0-确定，-1-取消

        private void NewButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = 1;
            Close();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = 0;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = -1;
            Close();
        }

        /// <summary>
        /// Unlike AskActivityMessageBox.Show there is no non-blocking option, so the returned code
        /// always comes after the dialog has closed.
        /// </summary>
        public static int Show(Window owner, string msg, string caption = "")
        {
            try
            {
                var dlg = new AskActivityResumeMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg },
                };
                dlg.ShowDialog();
                return dlg._ret;
            }
            catch (System.Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Any exception is toasted and logged and returned as -1, which callers cannot
                // tell apart from Cancel.
                return -1;
            }
        }
    }
}
