namespace VeldaRel.Common
{
    /// <summary>
    /// 公告类型
    /// </summary>
    public enum NoticeType
    {
        /// <summary>
        /// Starts at 1, so 0 is not a valid type.
        /// </summary>
        Class = 1,

        Subject = 2,
    }
}
