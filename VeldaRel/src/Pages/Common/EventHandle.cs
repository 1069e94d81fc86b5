namespace VeldaRel.Pages.Common
{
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
