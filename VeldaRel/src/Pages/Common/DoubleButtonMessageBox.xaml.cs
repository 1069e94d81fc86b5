/*
 * Shows a modal two-button confirmation dialog and reports which button closed it. Show builds the
 * window and fills in the caption, the message and both button labels. It then blocks in
 * ShowDialog and reads the _ret flag, which the button handlers set just before they close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// DoubleButtonMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class DoubleButtonMessageBox : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way counts as a
        /// cancel.
        /// </summary>
        private bool _ret;
        public DoubleButtonMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user move the window by dragging the element this handler is attached to.
        /// </summary>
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

        public static bool Show(Window owner, string msg, string caption = "", string okStr = "确定", string cancelStr = "取消")
        {
            try
            {
                // The nested initializers set properties on the controls that InitializeComponent
                // already created; they do not replace those controls.
                var item = new DoubleButtonMessageBox()
                {
                    Owner = owner,
                    CaptionTextBlock =
                    {
                        Text = caption
                    },
                    MsgTextBlock =
                    {
                        Text = msg,
                    },
                    OkButton =
                    {
                        Content = okStr
                    },
                    CancelButton =
                    {
                        Content = cancelStr
                    }
                };
                item.ShowDialog();
                return item._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            // Reached only when building or showing the dialog threw; the error has been toasted
            // and logged, and the caller gets false as if the user had cancelled.
            return false;
        }
    }
}
