namespace VeldaRel.Bridger
{
    /// <summary>
    /// 题干和答案的类型
    /// </summary>
    public enum DradarelQuestionAnswerType
    {
        /// <summary>
        /// Values run 0 to 3 in declared order; inserting one renumbers later members.
        /// </summary>
        DradarelAnswerTypeLong,//长答案
        DradarelAnswerTypeText,//文本
        DradarelAnswerTypeImage,//图像
        DradarelQuestionAnswerTypeWhiteboard //白板
    }
}
