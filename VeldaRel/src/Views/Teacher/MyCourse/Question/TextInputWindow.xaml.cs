/*
 * A modal text-entry dialog with a live remaining-character counter. Show sets the length limit,
 * whether empty text is allowed, whether the limit is enforced and whether cancel is visible. It
 * then blocks in ShowDialog and returns _result. The counter is refreshed on every text change,
 * and OnOk checks it before storing trimmed text. Because _result starts with Cancel true, any
 * close other than a successful OK reports a cancel.
 */
using System;
using VeldaRel.Component.Control;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{

    public delegate void CompleteInputEventHandle(string text, bool cancel);
    public class TextInputResult
    {
        public string Content { get; set; }

        /// <summary>
        /// 是否是对话取消按钮
        /// </summary>
        public bool Cancel { get; set; }
    }
    /// <summary>
    /// TextInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextInputWindow
    {
        private int _allowLength;
        /// <summary>
        /// Starts cancelled, so closing the window without a successful OK yields Cancel true with
        /// Content still null.
        /// </summary>
        private readonly TextInputResult _result = new TextInputResult { Cancel = true };
        private bool _allowEmptyString = true;
        /// <summary>
        /// When false, OnOk ignores a negative remaining count and accepts overlong text.
        /// </summary>
        private bool _usedAllowLength = true;
        public event CompleteInputEventHandle CompleteInput;
        /// <summary>
        /// This is overwritten by SetRemainCount in Show before the dialog is displayed.
        /// </summary>
        private int _remainCount = SiteConst.MaxCourseNameCount;

        public TextInputWindow()
        {
            InitializeComponent();
            InputTextBox.Focus();

        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static TextInputResult Show(Window owner, int allowLength, string caption, string description, bool allowEmptyString = true, bool usedAllowLength = true, bool canCancel = true)
        {
            try
            {
                var win = new TextInputWindow
                {
                    Owner = owner,
                    _allowLength = allowLength,
                    _usedAllowLength = usedAllowLength,
                    _allowEmptyString = allowEmptyString,
                    CaptionTextBlock = { Text = caption },
                    InputTextBox = { Text = description, MaxLength = allowLength },
                    CancelButton = { Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed }
                };
                // Count() counts UTF-16 chars. For example, allowLength 20 with a 5-char
                // description shows 15 remaining.
                win.SetRemainCount(description.Count());
                win.ShowDialog();
                return win._result;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new TextInputResult
                {
                    Cancel = true
                };
            }
        }

        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetRemainCount(InputTextBox.Text.Count());
        }

        private void SetRemainCount(int usedCount)
        {
            // The result can go negative. For example, 22 chars with allowLength 20 gives -2,
            // which OnOk rejects when _usedAllowLength is true.
            _remainCount = _allowLength - usedCount;
            RemainCountTextBlock.Text = "还可以输入" + _remainCount + "个字";
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (_remainCount < 0 && _usedAllowLength)
            {
                Toaster.Toast(this, "字符数超出允许的最大范围,请修改。");
            }
            else if (!_allowEmptyString && string.IsNullOrWhiteSpace(InputTextBox.Text.Trim()))
            {
                Toaster.Toast(this, "输入字串不能为空,请修改。");
            }
            else
            {
                _result.Cancel = false;
                // Content is trimmed, while the length check above counted the untrimmed text
                // including surrounding spaces.
                _result.Content = InputTextBox.Text.Trim();
                Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result.Cancel = true;
            // A cancel clears Content to empty rather than leaving it null, unlike a close without
            // any button.
            _result.Content = string.Empty;
            Close();
        }

        protected virtual void OnCompleteInput(string text, bool cancel)
        {
            var handle = CompleteInput;
            if (handle != null) handle(text, cancel);
        }
    }
}
