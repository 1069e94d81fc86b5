/*
 * Shows a modal single-field text dialog with an optional length limit, an optional empty check
 * and an optional cancel button, and returns the trimmed text in a TextInputResult. Show copies
 * its arguments into fields before ShowDialog. Each edit recomputes _remainCount through
 * SetRemainCount, and HandleInput reads it when OK is pressed. When the window becomes visible,
 * keyboard focus goes to the text box with the caret at the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 文本输入.
    /// </summary>
    public partial class TextInputWindow
    {
        public TextInputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancel stays true until a confirmed input in HandleInput clears it.
        /// </summary>
        private readonly TextInputResult _result = new TextInputResult {Cancel = true};

        /// <summary>
        /// 字数.
        /// </summary>
        private int _allowLength;

        /// <summary>
        /// 字数是否允许超出.
        /// </summary>
        private bool _usedAllowLength = true;

        /// <summary>
        /// 是否允许空字串.
        /// </summary>
        private bool _allowEmptyString = true;

        /// <summary>
        /// 剩余字数.
        /// </summary>
        private int _remainCount = int.MaxValue;

        public static TextInputResult Show(Window owner, int allowLength, string caption, string description, bool allowEmptyString = true, bool usedAllowLength = true, bool canCancel = true)
        {
            try
            {
                var wnd = new TextInputWindow
                {
                    Owner = owner,
                    _allowLength = allowLength,
                    _usedAllowLength = usedAllowLength,
                    _allowEmptyString = allowEmptyString,
                    CaptionTextBlock = {Text = caption},
                    InputTextBox = {Text = description},
                    CancelButton = {Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed},
                };
                // Computes the remaining count for the initial text, so OK is judged on it even if
                // the user never edits. A null description throws here, and Show then returns a
                // cancelled result.
                wnd.SetRemainCount(description.Count(item => true));
                wnd.ShowDialog();
                return wnd._result;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new TextInputResult(){Cancel = true};
            }
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetRemainCount(InputTextBox.Text.Count(item => true));
        }

        private void SetRemainCount(int usedCount)
        {
            // An allowLength of 0 means no limit, so the count starts from int.MaxValue.
            // Otherwise, for example, a limit of 10 with 12 characters gives -2 and a red label.
            _remainCount = _allowLength == 0 ? int.MaxValue - usedCount : _allowLength - usedCount;
            RemainCountTextBlock.Text = "还可以输入" + _remainCount + "个字";
            RemainCountTextBlock.Foreground = new SolidColorBrush(_remainCount < 0 ? Colors.Red : Colors.Black);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            HandleInput();
        }

        private void HandleInput()
        {
            // Going over the limit blocks OK only when usedAllowLength is true; with false, the
            // red count is shown but the text is accepted.
            if (_remainCount < 0 && _usedAllowLength)
            {
                Toaster.Toast(this, "字符数超出允许的最大范围,请修改。");
                return;
            }

            // Whitespace-only text counts as empty and is rejected only when allowEmptyString is
            // false.
            if (!_allowEmptyString && string.IsNullOrWhiteSpace(InputTextBox.Text.Trim()))
            {
                Toaster.Toast(this, "输入字串不能为空,请修改。");
                return;
            }

            _result.Cancel = false;
            _result.Content = InputTextBox.Text.Trim();
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result.Cancel = true;
            // Cancel also sets Content to empty, whereas closing the window any other way leaves
            // Content null with Cancel true.
            _result.Content = string.Empty;
            Close();
        }

        public event CompleteInputEventHandle CompleteInput;

        protected virtual void OnCompleteInput(string text, bool cancel)
        {
            if (CompleteInput != null)
                CompleteInput(text, cancel);
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void EditTextBlockWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                InputTextBox.Select(InputTextBox.Text.Count(item => true), 0);
                // Focus and caret are set again at Background priority, which runs after the
                // dispatcher's pending layout and rendering work, so they take effect once the
                // window has finished showing.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(InputTextBox);
                    InputTextBox.Select(InputTextBox.Text.Length, 0);
                }));
            }
        }
    }

    /// <summary>
    /// 文本输入结果.
    /// </summary>
    public class TextInputResult
    {
        /// <summary>
        /// 内容。
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 是否选择取消。
        /// </summary>
        public bool Cancel { get; set; }
    }
}
