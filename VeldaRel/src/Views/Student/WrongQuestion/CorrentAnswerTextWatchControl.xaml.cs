/*
 * Overlay that shows a block of text and reports when the user dismisses it. A mouse or stylus
 * press anywhere on the whole area raises Complete. Presses on the content area are marked
 * handled, so they stop there and do not close it. Show(text) fills the text and makes the control
 * visible.
 */
using System.Windows;
using System.Windows.Input;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Student.WrongQuestion
{
    public partial class CorrentAnswerTextWatchControl
    {
        #region Fro Hide

        /// <summary>
        /// 当动作完成时:隐藏
        /// </summary>
        public event CompleteEventHandle Complete;
        public CorrentAnswerTextWatchControl()
        {
            InitializeComponent();
        }
        private void Whole_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

        private void Whole_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            Hide();
        }

        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Content_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        private void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            // Visibility is not changed here; whoever handles Complete has to hide or remove the
            // control.
            OnComplete();
        }

        public void Show(string text)
        {
            ContentTextBlock.Text = text;
            Show();
        }


        protected virtual void OnComplete()
        {
            // Copying the event to a local before the null check means the check and the call use
            // the same handler list.
            var handler = Complete;
            if (handler != null) handler();
        }
    }
}
