/*
 * List item states numbered 0 to 2; Default is 0.
 */
namespace VeldaRel.Component.ScrollListBox.ViewModel
{
    public enum ItemState
    {
        Default,
        Selected,
        Modify,
    }
}
