/*
 * A parameterless callback for a change of date selection.
 */
namespace VeldaRel.DateFilter
{
    public delegate void DateSelectionChangedEventHandle();
}
