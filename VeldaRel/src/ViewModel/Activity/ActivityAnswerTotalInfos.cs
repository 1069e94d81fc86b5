using VeldaRel.Bridger.Activity;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 活动记录中的一道题（综合题的每个小题一行）
    /// </summary>
    public class ActivityAnswerTotalInfos
    {
        /// <summary>
        /// 在列表中的位置
        /// </summary>
        public int Index { get; set; }

        public int BigQuestionNo { get; set; }

        /// <summary>
        /// 0 表示不是小题
        /// </summary>
        public int SmallQuestionNo { get; set; }

        /// <summary>
        /// 用时（秒）
        /// </summary>
        public int PassedTime { get; set; }

        public DradarelQuestionSubActivity QuestionSubActivity { get; set; }
    }
}
