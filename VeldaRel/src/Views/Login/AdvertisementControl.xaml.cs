/*
 * Code-behind for an advertisement user control that stops bring-into-view requests from its
 * content grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// AdvertisementControl.xaml 的交互逻辑
    /// </summary>
    public partial class AdvertisementControl : UserControl
    {
        public AdvertisementControl()
        {
            InitializeComponent();
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the routed event handled keeps it from bubbling up to an enclosing
            // ScrollViewer, which would otherwise scroll.
            e.Handled = true;
        }
    }
}
