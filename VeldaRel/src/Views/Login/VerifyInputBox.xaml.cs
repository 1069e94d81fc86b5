/*
 * Builds a verification entry of up to four characters in FirstTextBlock, one Input call at a
 * time, and raises InputComplete whenever the length is four. Rollback removes the last character
 * and Reset clears the text; neither raises the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// VerifyInputBox.xaml 的交互逻辑
    /// </summary>
    public partial class VerifyInputBox : UserControl
    {
        public delegate void InputCompleteEventHandle(string input);
        public event InputCompleteEventHandle InputComplete;
        protected virtual void OnInputComplete(string input)
        {
            // Copying the handler to a local means a subscriber removed between the check and the
            // call cannot cause a null invocation.
            InputCompleteEventHandle handle = InputComplete;
            if (handle != null) handle(input);
        }

        public VerifyInputBox()
        {
            InitializeComponent();
        }

        public void Input(string code)
        {
            // Verify runs even when nothing is appended, so each further Input on a full
            // four-character entry raises InputComplete again.
            if (FirstTextBlock.Text.Count() < 4)
            {
                FirstTextBlock.Text = FirstTextBlock.Text + code;
            }
            Verify();
        }

        private void Verify()
        {
            if (FirstTextBlock.Text.Count() == 4)
            {
                OnInputComplete(FirstTextBlock.Text);
            }
        }

        private void Rollback()
        {
            // On empty text this does nothing, so repeated rollbacks stop at an empty entry.
            if (FirstTextBlock.Text.Any())
            {
                var text = FirstTextBlock.Text;
                FirstTextBlock.Text = text.Remove(FirstTextBlock.Text.Count() - 1);
            }
        }

        private void OnRollBack(object sender, RoutedEventArgs e)
        {
            Rollback();
        }

        public void Reset()
        {
            FirstTextBlock.Text = string.Empty;
        }
    }
}
