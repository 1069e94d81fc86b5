using System.Windows;
using System.Windows.Controls;
using VeldaRel.Common.Helper;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// A TextBox that opens the system on-screen keyboard whenever it takes the focus, as the
    /// password boxes do.
    /// </summary>
    public class VirtualKeyboardTextBox : TextBox
    {
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            VirtualKeyboard.Instance().TryRun();
        }
    }
}
