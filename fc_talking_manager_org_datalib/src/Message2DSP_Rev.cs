using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// Received message: head picture on the left, sender name above the bubble.
    /// </summary>
    public class Message2DSP_Rev : Message2DSP
    {
        public Message2DSP_Rev()
        {
            Grid.SetColumn(_btHeader, 0);
            _body.HorizontalAlignment = HorizontalAlignment.Left;
            _bubble.Background = Brushes.White;
        }
    }
}
