// Stand-in for Telerik's DragDropManager (not served by any package registry): only the members VeldaRel uses.
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.DragDrop
{
    public static class DragDropManager
    {
        public static void SetTouchDragTrigger(ListBoxDragDropBehavior behavior, TouchDragTrigger trigger)
        {
            behavior.TouchDragTrigger = trigger;
        }
    }
}
