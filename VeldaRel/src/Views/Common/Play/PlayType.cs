namespace VeldaRel.Views.Common.Play
{
    /// <summary>
    /// 播放类型
    /// </summary>
    public enum PlayType
    {
        /// <summary>
        /// Explicit values 0 to 4; Cache is 0 and therefore the default.
        /// </summary>
        Cache = 0, //缓存播放
        Local = 1, //本地播放
        Resource = 2, //资源池播放
        Cloud = 3, //麦课播放
        Preview = 4, // 预览播放
        Doc = 5 // 文档课件播放，与本地课件一样打开
    }
}
