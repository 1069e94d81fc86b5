/*
 * Turns a Telerik list-box drag and drop into a single from/to index pair and raises DragDropMoved
 * once the drop completes, only when the position changed. Drop records the indices and
 * DragDropCompleted reports and then resets them.
 */
using System.Diagnostics.CodeAnalysis;
using Telerik.Windows.DragDrop.Behaviors;

namespace VeldaRel.Common.Other
{
    public delegate void DragDropMovedEventHandle(int from, int to);

    public class CustomListBoxDragDropBehavior : ListBoxDragDropBehavior
    {
        private int _from;
        private int _to;

        public override void Drop(DragDropState state)
        {
            if (state.DraggedItems != null)
            {
                _from = 0;
                foreach (var draggedItem in state.DraggedItems)
                {
                    // Only the first dragged item's source index is kept; IndexOf gives -1 if it
                    // is not in the source.
                    _from = state.SourceItemsSource.IndexOf(draggedItem);
                    break;
                }
                base.Drop(state);
                _to = state.InsertIndex;

                if (_to == -1)
                {
                    _to = state.DestinationItemsSource.Count;
                }
                // Moving down lowers the target by one, since the item's own old slot lies before
                // the insert point: from 1 with insert index 4 gives 3, and with index -1 in a
                // five-item list 5 becomes 4.
                if (_from < _to)
                {
                    _to--;
                    if (_to < 0)
                        _to = 0;
                }
            }
        }

        public override void DragDropCompleted(DragDropState state)
        {
            base.DragDropCompleted(state);

            if (_from != _to)
            {
                OnDragDropMoved(_from, _to);
            }
            _from = 0;
            _to = 0;
        }

        public event DragDropMovedEventHandle DragDropMoved;

        protected virtual void OnDragDropMoved(int from, int to)
        {
            DragDropMovedEventHandle handler = DragDropMoved;
            if (handler != null) handler(from, to);
        }
    }
}
