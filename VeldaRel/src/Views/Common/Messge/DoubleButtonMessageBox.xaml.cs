/*
 * Modal two-button message box that tells the caller whether the user confirmed. Show fills in the
 * caption, message and button texts, opens the dialog over the owner and returns _ret once it
 * closes. OK sets _ret to true, Cancel sets it to false, and closing any other way leaves it
 * false.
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
    /// DoubleButtonMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class DoubleButtonMessageBox : Window
    {
        /// <summary>
        /// Stays false unless OK is pressed.
        /// </summary>
        private bool _ret = false;

        public DoubleButtonMessageBox()
        {
            InitializeComponent();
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
        public static bool Show(Window owner, string msg, string caption = "", string okStr = "确定", string cancelStr = "取消")
        {
            // Any exception is toasted and logged and counts as not confirmed.
            try
            {
                // The nested initializers set Text and Content on the elements that
                // InitializeComponent created; they do not replace those elements.
                DoubleButtonMessageBox messageBox = new DoubleButtonMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = {Text = caption},
                    MsgTextBlock = {Text = msg},
                    OkButton = {Content = okStr},
                    CancelButton = { Content = cancelStr}
                };
                messageBox.ShowDialog();
                return messageBox._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return false;
            }
        }
    }
}
