/*
 * Modal message box with a single button that shows a caption and message over an owner window and
 * returns once the user closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Messge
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

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="msg">消息正文</param>
        /// <param name="caption">标题</param>
        /// <param name="owner">父窗体，显示在父窗体中心</param>
        public static void Show(Window owner, string msg, string caption = "", string btnStr = "确定")
        {
            // Exceptions while building or showing the box are toasted and logged instead of
            // reaching the caller.
            try
            {
                // The nested initializers set text and button content on the existing named
                // elements from the XAML, so InitializeComponent must have run first, which the
                // constructor ensures.
                SingleButtonMessageBox messageBox = new SingleButtonMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg },
                    OkButton = { Content = btnStr }
                };
                messageBox.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
            }
        }
    }
}
