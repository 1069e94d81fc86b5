namespace VeldaRel.Common
{
    public enum QuestionSourceType
    {
        /// <summary>
        /// 本地题目
        /// </summary>
        Local,
        /// <summary>
        /// 云空间题目
        /// </summary>
        Cloud
    }
}
