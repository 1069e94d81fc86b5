using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 课程测验题列表的一项：Index 是在列表中的位置，Answer 为 0 表示未作答。
    /// </summary>
    public class TestAnswerInfos
    {
        /// <summary>
        /// Position in the displayed list, so it has to be renumbered whenever items are added or
        /// removed.
        /// </summary>
        public int Index { get; set; }

        public int QuestionId { get; set; }

        public string QuestionGuid { get; set; }

        public QuestionType QuestionType { get; set; }

        public int BigQuestionNo { get; set; }

        public int SmallQuestionNo { get; set; }

        public int AnswerId { get; set; }

        public int Answer { get; set; }

        public int RightAnswer { get; set; }

        public string AnswerPic { get; set; }

        public AnswerResult AnswerResult { get; set; }
    }
}
