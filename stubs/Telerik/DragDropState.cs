// Stand-in for Telerik's DragDropState (not served by any package registry): only the members VeldaRel uses.
using System.Collections;

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// One drop on a list: the items dragged, the lists they leave and enter, and the index they go to
    /// (counted before they leave; -1 = after the last item).
    /// </summary>
    public class DragDropState
    {
        public IEnumerable DraggedItems { get; set; }
        public IList SourceItemsSource { get; set; }
        public IList DestinationItemsSource { get; set; }
        public int InsertIndex { get; set; }
    }
}
