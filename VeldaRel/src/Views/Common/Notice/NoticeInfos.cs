namespace VeldaRel.Views.Common.Notice
{
    /// <summary>
    /// 已发通知列表的一项
    /// </summary>
    public class NoticeInfos
    {
        public int Id { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// The date is kept as text and never parsed.
        /// </summary>
        public string Date { get; set; }
    }
}
