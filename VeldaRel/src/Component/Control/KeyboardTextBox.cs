using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Common.Helper;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// A TextBox that opens the system on-screen keyboard when it is touched with a finger or pen,
    /// so text can be typed on a touch screen without a keyboard.
    /// </summary>
    public class KeyboardTextBox : TextBox
    {
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            VirtualKeyboard.Instance().TryRun();
        }
    }
}
