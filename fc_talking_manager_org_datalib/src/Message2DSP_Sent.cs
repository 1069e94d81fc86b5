using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// Own message: head picture on the right, no name.
    /// </summary>
    public class Message2DSP_Sent : Message2DSP
    {
        public Message2DSP_Sent()
        {
            Grid.SetColumn(_btHeader, 2);
            _body.HorizontalAlignment = HorizontalAlignment.Right;
            _tbName.Visibility = Visibility.Collapsed;
            _bubble.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b2e281"));
        }
    }
}
