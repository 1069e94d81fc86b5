/*
 * Draggable dialog window that asks the user to confirm, give up or cancel. Show creates it with
 * an owner, caption and message, displays it, and returns the code the clicked button stored
 * before closing it.
 */
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// AskActivityMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class AskActivityMessageBox : Window
    {
        public AskActivityMessageBox()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Starts at 0, so a window closed without any of the three buttons reports the same code
        /// as OK.
        /// </summary>
        private int _ret;//1-放弃，0-确定，-1-取消

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = 0;
            Close();
        }
        
        private void GiveupButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = 1;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _ret = -1;
            Close();
        }

        public static int Show(Window owner, string msg, string caption = "", bool isBlocking = true)
        {
            try
            {
                var dlg = new AskActivityMessageBox
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg },
                };
                // With isBlocking false, Show returns at once, before any click, so the value read
                // below is still the initial 0.
                if (isBlocking)
                    dlg.ShowDialog();
                else
                    dlg.Show();
                return dlg._ret;
            }
            catch (System.Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Errors while building or showing the dialog are toasted and logged, and are
                // reported as -1, the same code as Cancel.
                return -1;
            }
        }
    }
}
