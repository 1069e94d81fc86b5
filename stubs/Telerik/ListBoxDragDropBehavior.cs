// Stand-in for Telerik's ListBoxDragDropBehavior (not served by any package registry): only the members VeldaRel uses.
using System.Linq;
using Telerik.Windows.DragDrop;

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// Moves the items dropped on a RadListBox into its items source.
    /// </summary>
    public class ListBoxDragDropBehavior
    {
        /// <summary>
        /// Whether items may be moved within the list they come from.
        /// </summary>
        public bool AllowReorder { get; set; }

        internal TouchDragTrigger TouchDragTrigger { get; set; }

        public virtual void Drop(DragDropState state)
        {
            if (!AllowReorder && state.SourceItemsSource == state.DestinationItemsSource)
                return;
            var insertIndex = state.InsertIndex == -1 ? state.DestinationItemsSource.Count : state.InsertIndex;
            foreach (var item in state.DraggedItems.Cast<object>().ToList())
            {
                var from = state.SourceItemsSource.IndexOf(item);
                state.SourceItemsSource.RemoveAt(from);
                if (state.SourceItemsSource == state.DestinationItemsSource && from < insertIndex)
                    insertIndex--;
                state.DestinationItemsSource.Insert(insertIndex++, item);
            }
        }

        /// <summary>
        /// Called on the source list's behaviour once the drag has ended; Drop has already moved the items.
        /// </summary>
        public virtual void DragDropCompleted(DragDropState state)
        {
        }
    }
}
