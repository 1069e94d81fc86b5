// Stand-in for Telerik's TouchDragTrigger (not served by any package registry): only the values VeldaRel uses.
namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// When a press on a list item turns into a drag.
    /// </summary>
    public enum TouchDragTrigger
    {
        /// <summary>After the pointer has moved past the system drag distance.</summary>
        TapAndMove,
        /// <summary>After the press is held and then moved past the system drag distance.</summary>
        TapAndHold,
        /// <summary>At the first move after the press.</summary>
        TapDown
    }
}
