using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// Marks a screen's query button while its filter differs from the defaults, so the user sees
    /// that the list is filtered.
    /// </summary>
    public static class SwitchQueryButtonStyle
    {
        public static void SwitchStyle(Button button, bool isDefault)
        {
            if (isDefault)
            {
                button.ClearValue(System.Windows.Controls.Control.FontWeightProperty);
                button.ClearValue(System.Windows.Controls.Control.ForegroundProperty);
            }
            else
            {
                button.FontWeight = FontWeights.Bold;
                button.Foreground = Brushes.OrangeRed;
            }
        }
    }
}
