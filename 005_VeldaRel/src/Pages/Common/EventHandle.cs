namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 监看视频指引点击事件 参数为指引视频下载地址
    /// </summary>
    public delegate void WatchGuideEventHandle(string url, int contentVersion, string name, string guid);

    /// <summary>
    /// Takes no arguments.
    /// </summary>
    public delegate void CompleteEventHandle();

    /// <summary>
    /// 查看更多公告事件
    /// </summary>
    public delegate void WatchMoreNoticeEventHandle();

    /// <summary>
    /// 用户评分改变
    /// </summary>
    /// <param name="rating"></param>
    public delegate void RatingChangedEventHandle(double rating);

    /// <summary>
    /// 更新公告数据
    /// </summary>
    public delegate void NoticeUpdateEventHandle(string msg, string date);
}
