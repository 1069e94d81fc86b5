// Stand-in for Telerik's RadListBox (not served by any package registry): a WPF ListBox plus the drag-and-drop reordering VeldaRel uses.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using WpfDragDrop = System.Windows.DragDrop;

namespace Telerik.Windows.Controls
{
    public class RadListBox : ListBox
    {
        private ListBoxDragDropBehavior _dragDropBehavior;
        private object _pressedItem;
        private Point _pressPoint;
        private object _draggedItem;
        private DragDropState _dropState;

        /// <summary>
        /// Lets the user drag items within the list; null turns dragging off.
        /// </summary>
        public ListBoxDragDropBehavior DragDropBehavior
        {
            get { return _dragDropBehavior; }
            set
            {
                _dragDropBehavior = value;
                AllowDrop = value != null;
            }
        }

        private IList ItemsList
        {
            get { return ItemsSource as IList ?? Items; }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var container = ContainerFromElement(this, (DependencyObject)e.OriginalSource);
            _pressedItem = container == null ? null : ItemContainerGenerator.ItemFromContainer(container);
            _pressPoint = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragDropBehavior == null || _pressedItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var moved = e.GetPosition(this) - _pressPoint;
            if (_dragDropBehavior.TouchDragTrigger != TouchDragTrigger.TapDown
                && Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _draggedItem = _pressedItem;
            _pressedItem = null;
            _dropState = null;
            WpfDragDrop.DoDragDrop(this, new DataObject(typeof(RadListBox), this), DragDropEffects.Move);
            if (_dropState != null)
                _dragDropBehavior.DragDropCompleted(_dropState);
            _draggedItem = null;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var source = e.Data.GetData(typeof(RadListBox)) as RadListBox;
            if (source == null || source._draggedItem == null || _dragDropBehavior == null)
                return;

            var insertIndex = -1;
            var container = ContainerFromElement(this, (DependencyObject)e.OriginalSource) as FrameworkElement;
            if (container != null)
            {
                insertIndex = ItemContainerGenerator.IndexFromContainer(container);
                if (e.GetPosition(container).Y > container.ActualHeight / 2)
                    insertIndex++;
            }
            var state = new DragDropState
            {
                DraggedItems = new[] { source._draggedItem },
                SourceItemsSource = source.ItemsList,
                DestinationItemsSource = ItemsList,
                InsertIndex = insertIndex
            };
            _dragDropBehavior.Drop(state);
            source._dropState = state;
            e.Handled = true;
        }
    }
}
