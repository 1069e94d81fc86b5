/*
 * Provides a custom message box whose static Show sets the caption and message, can hide the
 * cancel button, and returns true only when OK was clicked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Messge
{
    public partial class UserMessageBox
    {
        /// <summary>
        /// 返回的结果
        /// </summary>
        private bool _ret;

        public UserMessageBox()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = false;
            Close();
        }

        public static bool Show(Window owner, String msg, String caption = "", bool isOnlyOk = false, bool isBlocking = true)
        {
            try
            {
                // The nested initializers assign Text on the existing caption and message blocks
                // rather than replacing the blocks.
                var window = new UserMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg },
                };
                // In OK-only mode, the OK button's label is replaced and the cancel button is
                // hidden.
                if (isOnlyOk)
                {
                    window.OkButton.Content = "确定";
                    window.CancelButton.Visibility = Visibility.Collapsed;
                }
                if (isBlocking)
                {
                    window.ShowDialog();
                }
                else
                {
                    // In non-blocking mode, Show returns right after the window opens, before any
                    // click, so the result it returns is always false.
                    window.Show();
                }

                return window._ret;
            }
            catch (Exception exp)
            {
                Toaster.Toast("出现异常：" + exp.Message);
                Log.LogHelper.WriteException(exp);
                // Exceptions are toasted and logged and return false, the same value as cancel.
                return false;
            }
        }
    }
}
