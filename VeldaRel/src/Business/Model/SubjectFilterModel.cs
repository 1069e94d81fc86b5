using System.Collections.Generic;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Model
{
    public class SubjectFilterModel
    {
        public int SubjectId { get; set; }

        public string SubjectName { get; set; }

        /// <summary>
        /// Null here makes Types fall back to the shared built-in list. An empty but non-null list
        /// is returned as is, so it yields no types, not the defaults.
        /// </summary>
        public IList<CourseOrQuestionTypeFilterModel> TypeList { get; set; }

        /// <summary>
        /// 题目类型：服务器未给出类型时用本地题型
        /// </summary>
        public IList<CourseOrQuestionTypeFilterModel> Types => TypeList ?? QuestionTypes;

        /// <summary>
        /// This array is shared by every instance whose TypeList is null, and so are the model
        /// objects in it. Changing a TypeName through Types changes it for all of them. Calling Add
        /// or Remove through Types throws NotSupportedException, because an array is fixed-size.
        /// The entry built from QuestionType.None comes first and carries the label for all types.
        /// </summary>
        private static readonly CourseOrQuestionTypeFilterModel[] QuestionTypes =
        {
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.None, TypeName = "全部" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.SingleChoice, TypeName = "单项选择题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.MultipleChoice, TypeName = "多项选择题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.Subjective, TypeName = "主观题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.SingleVote, TypeName = "单选投票题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.MultipleVote, TypeName = "多选投票题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.Survey, TypeName = "调查题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.TrueOrFalse, TypeName = "判断题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.Adventitious, TypeName = "不定项选择题" },
            new CourseOrQuestionTypeFilterModel { TypeCode = (int)QuestionType.Comprehensive, TypeName = "综合题" }
        };
    }
}
