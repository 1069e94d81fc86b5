/*
 * A popup whose two buttons each hide it and then raise NotifyWatermarkChanged, with true for
 * delete and false for add.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Common.Record
{
    public partial class WatermarkPop
    {
        public WatermarkPop()
        {
            InitializeComponent();
        }

        private void OnAddWatermark(object sender, RoutedEventArgs e)
        {
            Hide();
            OnNotifyWatermarkChanged(false);
        }

        private void OnDeleteWatermark(object sender, RoutedEventArgs e)
        {
            Hide();
            OnNotifyWatermarkChanged(true);
        }

        public event NotifyWatermarkChangedEventHandle NotifyWatermarkChanged;
        protected virtual void OnNotifyWatermarkChanged(bool delete)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null handler.
            NotifyWatermarkChangedEventHandle handle = NotifyWatermarkChanged;
            if (handle != null) handle(delete);
        }
    }
}
