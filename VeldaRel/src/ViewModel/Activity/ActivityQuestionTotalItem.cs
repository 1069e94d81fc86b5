using System.Collections.Generic;
using VeldaRel.Bridger.Activity;
using VeldaRel.Views.Common.ClassTest.Student;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 学生查看批阅时的一道题：讲评与已批阅的作答
    /// </summary>
    public class ActivityQuestionTotalItem
    {
        public int Index { get; set; }

        /// <summary>
        /// Question number of this question.
        /// </summary>
        public int BigQuestionNo { get; set; }

        public string QuestionGuid { get; set; }

        public string SubActivityGuid { get; set; }

        /// <summary>
        /// The subactivity holding this question's answers.
        /// </summary>
        public DradarelQuestionSubActivity QuestionSubActivity { get; set; }

        public IList<StudentAnswerCommentInfoItem> CommentStudentList { get; set; }

        /// <summary>
        /// 当前查看的作答（0 为讲评）
        /// </summary>
        public int CurrentStudentId { get; set; }

        public string AnswerPackageGuid { get; set; }
    }
}
