using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// A ListBox that reports every click on an item through ClickItem, also when the item is
    /// already selected (SelectionChanged stays silent then).
    /// </summary>
    public class ClickListBox : ListBox
    {
        public event ClickItemEventHandle ClickItem;

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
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
