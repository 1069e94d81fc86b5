/*
 * Callbacks for clicking a list box item and for changing a page index.
 */
namespace VeldaRel.Control
{
    public delegate void ClickItemEventHandle(System.Windows.Controls.ListBoxItem sender);

    public delegate void PageSelectionChangedEventHandle(int index);
}
