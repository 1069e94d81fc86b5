/*
 * A callback that hands a LoadAction to its handler.
 */
namespace VeldaRel.IncrementalViewer
{
    public delegate void LoadActionHandleEventHandle(LoadAction loadAction);
}
