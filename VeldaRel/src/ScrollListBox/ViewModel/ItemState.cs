using Telerik.Windows.Data;

namespace VeldaRel.ScrollListBox.ViewModel
{
    /// <summary>
    /// The three states an item in the scrolling list can take.
    /// </summary>
    public enum ItemState
    {
        Default,
        Selected,
        Modify
    }
}
