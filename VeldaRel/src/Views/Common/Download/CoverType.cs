namespace VeldaRel.Views.Common.Download
{
    /// <summary>
    /// SaveAs is 0, so an unset choice reads as save-as, not cancel.
    /// </summary>
    public enum CoverType
    {
        /// <summary>
        /// 下载另存为
        /// </summary>
        SaveAs,
        /// <summary>
        /// 下载覆盖
        /// </summary>
        Cover,
        /// <summary>
        /// 下载取消
        /// </summary>
        Cancel
    }
}
