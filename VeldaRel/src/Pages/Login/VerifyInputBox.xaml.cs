/*
 * Accumulates a code of at most four characters one piece at a time and raises InputComplete
 * whenever an Input call leaves exactly four. For example, "12" plus "3" gives "123" with no
 * event, and adding "4" gives "1234" and fires. Input arriving at four characters is dropped, but
 * it fires the event again.
 */
using System.Windows;

namespace VeldaRel.Pages.Login
{
    using System.Linq;
    using System.Windows.Controls;

    public partial class VerifyInputBox
    {
        public VerifyInputBox()
        {
            this.InitializeComponent();
        }

        public void Input(string code)
        {
            if (this.FirstTextBlock.Text.Count() < 4)
            {
                this.FirstTextBlock.Text += code;
            }

            this.Verify();
        }
        
        private void Verify()
        {
            if (this.FirstTextBlock.Text.Count() == 4)
            {
                this.OnInputComplete(this.FirstTextBlock.Text);
            }
        }

        public delegate void InputCompleteEventHandle(string input);

        public event InputCompleteEventHandle InputComplete;

        protected virtual void OnInputComplete(string input)
        {
            InputCompleteEventHandle handle = this.InputComplete;
            if (handle != null) handle(input);
        }

        private void Rollback()
        {
            if (this.FirstTextBlock.Text.Any())
            {
                // Removes only the last character; an empty box is left alone.
                this.FirstTextBlock.Text = this.FirstTextBlock.Text.Remove(this.FirstTextBlock.Text.Count() - 1);
            }
        }

        private void OnRollBack(object sender, RoutedEventArgs e)
        {
            this.Rollback();
        }

        public void Reset()
        {
            this.FirstTextBlock.Text = string.Empty;
        }
       
    }
}
