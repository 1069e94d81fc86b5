namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 监看视频指引点击事件 参数为指引视频下载地址
    /// </summary>
    public delegate void WatchGuideEventHandle(string url, int contentVersion, string name, string guid);
}
