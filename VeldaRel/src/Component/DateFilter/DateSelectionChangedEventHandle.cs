/*
 * Parameterless notice that the date selection changed.
 */
namespace VeldaRel.Component.DateFilter
{
    public delegate void DateSelectionChangedEventHandle();
}
