/*
 * Callback that passes the clicked ListBoxItem.
 */
using System.Windows.Controls;
namespace VeldaRel.Component.Control
{
    public delegate void ClickItemEventHandle(ListBoxItem sender);
}
