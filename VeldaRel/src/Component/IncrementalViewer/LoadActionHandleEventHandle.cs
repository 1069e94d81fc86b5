/*
 * Callback that receives which LoadAction to carry out.
 */
namespace VeldaRel.Component.IncrementalViewer
{
    public delegate void LoadActionHandleEventHandle(LoadAction loadAction);
}
