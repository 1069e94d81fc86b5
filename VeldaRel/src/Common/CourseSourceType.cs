namespace VeldaRel.Common
{
    /// <summary>
    /// Values are Local 0, Cloud 1 and Resource 2.
    /// </summary>
    public enum CourseSourceType
    {
        /// <summary>
        /// 本地课件
        /// </summary>
        Local,

        /// <summary>
        /// 云空间课件，需要鉴权和下载到本地
        /// </summary>
        Cloud,

        /// <summary>
        /// 精品课，只能播放不能编辑
        /// </summary>
        Resource
    }
}
