namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// 更多动作类型
    /// </summary>
    public enum MoreAction
    {
        /// <summary>
        /// None is 0 and the default value.
        /// </summary>
        None = 0,
        Refresh, //刷新
        Cache   //缓存
    }
}
