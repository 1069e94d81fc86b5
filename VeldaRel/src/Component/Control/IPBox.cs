using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// A TextBox for an IPv4 address: takes only digits and dots, at most 15 characters. The
    /// caller checks the whole address (FunConst.ValidateIpAddress).
    /// </summary>
    public class IPBox : TextBox
    {
        public IPBox()
        {
            MaxLength = 15;
            InputMethod.SetIsInputMethodEnabled(this, false);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(c => char.IsDigit(c) || c == '.');
            base.OnPreviewTextInput(e);
        }
    }
}
