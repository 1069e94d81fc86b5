using VeldaRel.Business.Model;

namespace VeldaRel.Views.Common.VideoImport
{
    /// <summary>
    /// 百度视频播放配置，首次播放时从服务器取得后缓存。
    /// </summary>
    public static class BaiduVideoPlayConfig
    {
        /// <summary>
        /// Null until it is set; readers must check before use.
        /// </summary>
        public static PlaySetModel PlaySet { get; set; }
    }
}
