/*
 * Shows a confirmation dialog with a caption and message, and returns true only when OK was
 * clicked. The dialog can be shown with an OK button only, and can be non-modal.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    public partial class UserMessageBox : Window
    {
        public UserMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way counts as cancel.
        /// </summary>
        private bool _ret = false;

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            this._ret = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            this._ret = false;
            Close();
        }

        /// <summary>
        /// 显示指定内容用户选择框，返回true-点击确定，false-点取消
        /// </summary>
        public static bool Show(Window owner, string msg, string caption = "", bool isOnlyOk = false, bool isBlocking = true)
        {
            try
            {
                var wnd = new UserMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg }
                };
                // OK-only mode relabels OK and hides Cancel, so the dialog works as a plain
                // notice.
                if (isOnlyOk)
                {
                    wnd.OkButton.Content = "确定";
                    wnd.CancelButton.Visibility = Visibility.Collapsed;
                }
                if (isBlocking)
                {
                    wnd.ShowDialog();
                }
                else
                {
                    // Show returns at once, so the value read below is still false when the user
                    // has not answered yet.
                    wnd.Show();
                }
                return wnd._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            // A failure to show the dialog is reported and then treated as a cancel.
            return false;
        }
    }
}
