/*
 * A draggable message window with a caption and a message. Create fills both texts and sets the
 * owner, and Show(msg) replaces the message and shows the window without blocking. The cancel
 * button raises CancelResume and then closes the window, so subscribers must attach before the
 * user clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// ResumeTestActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResumeTestActivityWindow : Window
    {
        public ResumeTestActivityWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The event fires before Close, so handlers still run while the window is open.
            OnCancelResume();
            this.Close();
        }

        public event CancelResumeEventHandle CancelResume;
        public delegate void CancelResumeEventHandle();
        protected virtual void OnCancelResume()
        {
            CancelResumeEventHandle handle = CancelResume;
            if (null != handle) handle();
        }

        public static ResumeTestActivityWindow Create(Window owner, string msg, string caption = "")
        {
            var window = new ResumeTestActivityWindow()
            {
                CaptionTextBlock = { Text = caption },
                MsgTextBlock = { Text = msg }
            };
            try
            {
                // A failure to set the owner is only logged, and the window is still returned
                // without an owner.
                window.Owner = owner;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return window;
        }

        /// <summary>
        /// This hides Window.Show with new, so the message is only replaced when the call is made
        /// through this type.
        /// </summary>
        public new void Show(string msg)
        {
            MsgTextBlock.Text = msg;
            base.Show();
        }
    }
}
