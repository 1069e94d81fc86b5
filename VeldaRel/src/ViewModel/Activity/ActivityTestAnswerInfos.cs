namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 学生的活动记录中的一道题
    /// </summary>
    public class ActivityTestAnswerInfos
    {
        /// <summary>
        /// 1-based: the first subactivity is question 1.
        /// </summary>
        public int BigQuestionNo { get; set; }

        public string QuestionGuid { get; set; }

        /// <summary>
        /// 本人是否作答
        /// </summary>
        public bool IsAnswered { get; set; }
    }
}
