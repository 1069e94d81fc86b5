/*
 * Load commands numbered like HandleType: FirstLoad 0, Refresh 1, Increase 2.
 */
namespace VeldaRel.Component.IncrementalViewer
{
    /// <summary>
    /// 加载命令
    /// </summary>
    public enum LoadAction
    {
        FirstLoad,
        Refresh,
        Increase,
    }
}
