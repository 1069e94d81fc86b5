using VeldaRel.Business.Enum;

namespace VeldaRel.Views.Teacher.MyClass
{
    /// <summary>
    /// 一道测验题的统计：题号、题型、作答率与正确率。
    /// </summary>
    public class QuestionTestTotalItemInfo
    {
        public int Id { get; set; }

        public QuestionType QuestionType { get; set; }

        public int BigQuestionNo { get; set; }

        /// <summary>
        /// 0 表示不是小题
        /// </summary>
        public int SmallQuestionNo { get; set; }

        public double AnswerRatio { get; set; }

        public double CorrentRatio { get; set; }
    }
}
