/*
 * Shows a modal three-way prompt and returns which button closed it: 1 for New, 0 for OK and -1
 * for Cancel. Show fills the caption and message text blocks before opening the dialog. An
 * exception is toasted and logged and returns -1, the same value as Cancel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for AskActivityResumeMessageBox.xaml
    /// </summary>
    public partial class AskActivityResumeMessageBox
    {
        /// <summary>
        /// Starts at 0, so closing the window without pressing any button reports the same result
        /// as OK.
        /// </summary>
        private int _ret = 0;

        public AskActivityResumeMessageBox()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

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

        public static int Show(Window owner, string msg, string caption = "")
        {
            try
            {
                var win = new AskActivityResumeMessageBox
                              {
                                  Owner = owner,
                                  CaptionTextBlock = {Text = caption},
                                  MsgTextBlock = {Text = msg},
                              };
                win.ShowDialog();
                return win._ret;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return -1;
            }
        }
    }
}
