/*
 * Shows a given text in a dismissible overlay and reports dismissal through the Complete event.
 * Show(string) fills the text block and makes the control visible. A mouse or stylus press
 * anywhere on the outer area calls Hide, which raises Complete. Presses on the inner content are
 * marked handled so they do not reach the outer handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.Student.WrongQuestion
{
    /// <summary>
    /// CorrentAnswerTextWatchControl.xaml 的交互逻辑
    /// </summary>
    public partial class CorrentAnswerTextWatchControl : UserControl
    {
        public CorrentAnswerTextWatchControl()
        {
            InitializeComponent();
        }

        #region 周边隐藏

        /// <summary>
        /// 整体界面按下事件
        /// </summary>
        private void Whole_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

        private void Whole_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// 内容界面按下事件
        /// </summary>
        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it bubbling to the outer area's handler, so taps
            // inside the content do not dismiss the control.
            e.Handled = true;
        }

        private void Content_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// 显示答案
        /// </summary>
        private void Show()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 隐藏答案
        /// </summary>
        private void Hide()
        {
            // Only raises Complete; Visibility is not changed here, so hiding the control is left
            // to the subscriber.
            OnComplete();
        }
        public void Show(string text)
        {
            // The text is set before the control is made visible, so it appears with the new
            // content.
            ContentTextBlock.Text = text;
            Show();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // With no subscriber, the null-conditional call does nothing.
            Complete?.Invoke();
        }
    }
}
