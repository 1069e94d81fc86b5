using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// A ListBox that reports every click on an item through ClickItem, also when the item is
    /// already selected (SelectionChanged stays silent then). The click is taken as it bubbles up,
    /// so a click that a button inside the item has already handled is not reported again.
    /// </summary>
    public class ClickListBox : ListBox
    {
        public event ClickItemEventHandle ClickItem;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var item = ContainerFromElement(this, (DependencyObject)e.OriginalSource) as ListBoxItem;
            if (item != null)
            {
                OnClickItem(item);
            }
        }

        protected virtual void OnClickItem(ListBoxItem sender)
        {
            ClickItem?.Invoke(sender);
        }
    }
}
