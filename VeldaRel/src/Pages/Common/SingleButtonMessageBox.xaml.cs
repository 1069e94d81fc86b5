/*
 * Shows a modal one-button message dialog with a caption, a message and a button label. Show fills
 * in those controls and blocks in ShowDialog, and the single button only closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// SingleButtonMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class SingleButtonMessageBox : Window
    {
        public SingleButtonMessageBox()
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
            Close();
        }

        public static void Show(Window owner, string msg, string caption = "", string btnStr = "确定")
        {
            // Exceptions while building or showing the dialog are toasted and logged, not
            // rethrown, and Show returns normally.
            try
            {
                var item = new SingleButtonMessageBox()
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
                        Content = btnStr
                    }
                };
                item.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }
    }
}
