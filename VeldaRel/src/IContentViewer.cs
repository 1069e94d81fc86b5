namespace VeldaRel
{
    /// <summary>
    /// 目前适应于EDU自定义资源的显示界面，ContentViewerInfo
    /// 及之后可能的拓展显示类型
    /// </summary>
    public interface IContentViewer
    {
        /// <summary>
        /// Each implementing viewer decides which of its scroll areas it resets.
        /// </summary>
        void ResetScrollPos(); // 重置内容显示的滚动视图
    }
}
