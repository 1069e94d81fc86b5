using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace VeldaRel.Views
{
    public static class FocusHelper
    {
        /// <summary>
        /// 在当前输入处理完后把焦点移到文本框，光标放在末尾。
        /// </summary>
        public static void FocusLast(TextBox textBox, Dispatcher dispatcher)
        {
            // Background priority runs after pending input and rendering, so the current event
            // cannot take the focus back.
            dispatcher.BeginInvoke((Action)(() =>
            {
                Keyboard.Focus(textBox);

                // This puts the caret after the last character with an empty selection.
                textBox.Select(textBox.Text.Length, 0);
            }), DispatcherPriority.Background);
        }
    }
}
