/*
 * Callback that passes the newly selected page index as an Int32.
 */
using System;
using System.Windows.Controls;

namespace VeldaRel.Component.Control
{
    public delegate void PageSelectionChangedEventHandle(Int32 index);
}
