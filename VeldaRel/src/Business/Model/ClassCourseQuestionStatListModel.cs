using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Model
{
    /// <summary>
    /// 班级课件中一道测验题的统计，比率为百分数
    /// </summary>
    public class ClassCourseQuestionStatListModel
    {
        /// <summary>
        /// A value of 80 means 80 percent, not 0.8.
        /// </summary>
        public double AccurateRate { get; set; }

        public int BigQuestionNo { get; set; }

        public int QuestionId { get; set; }

        public QuestionType QuestionType { get; set; }

        public double ResponseRate { get; set; }

        /// <summary>
        /// 0 表示不是小题
        /// </summary>
        public int SmallQuestionNo { get; set; }
    }
}
