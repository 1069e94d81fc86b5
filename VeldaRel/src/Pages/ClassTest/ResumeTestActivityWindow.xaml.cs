/*
 * Builds a small draggable window that shows a caption and a message and lets the user cancel.
 * Pressing the cancel button raises CancelResume and then closes the window. Callers build it
 * through Create and can later change the message and show it through Show.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Log;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// ResumeTestActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResumeTestActivityWindow
    {
        /// <summary>
        /// Signature of the CancelResume event; it takes no arguments.
        /// </summary>
        public delegate void CancelResumeEventHandle();

        public ResumeTestActivityWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the borderless window be dragged by any element wired to this handler.
            DragMove();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before Close, while the window is still open.
            OnCancelResume();
            Close();
        }

        public event CancelResumeEventHandle CancelResume;

        protected virtual void OnCancelResume()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null call.
            var handle = CancelResume;
            if (handle != null) handle();
        }

        public static ResumeTestActivityWindow Create(Window owner, string msg, string caption = "")
        {
            try
            {
                var dlg = new ResumeTestActivityWindow
                {
                    Owner = owner,
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg }
                };
                return dlg;
            }
            catch (Exception ex)
            {
                // If anything in the first build throws, the window is built again without an
                // Owner and the exception is logged, so the caller still gets a usable window.
                var dlg = new ResumeTestActivityWindow
                {
                    CaptionTextBlock = { Text = caption },
                    MsgTextBlock = { Text = msg }
                };
                LogHelper.WriteException(ex);
                return dlg;
            }
        }

        public void Show(string msg)
        {
            // The message is replaced before the window is shown, so text set in Create is
            // overwritten.
            MsgTextBlock.Text = msg;
            base.Show();
        }
    }
}
