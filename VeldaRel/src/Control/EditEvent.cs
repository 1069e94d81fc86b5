/*
 * Parameterless edit-bar callbacks, plus one that reports a NewEditBar.ToolbarState.
 */
namespace VeldaRel.Control
{
    public delegate void EditEventHandle();
    public delegate void EditStateChangedEventHandle(NewEditBar.ToolbarState state);
    public delegate void DeleteEventHandle();
    public delegate void NewEventHandle();
    public delegate void FinishEevntHandle();
}
