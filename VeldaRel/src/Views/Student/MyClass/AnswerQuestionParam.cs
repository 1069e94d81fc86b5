/*
 * Holds the context for answering a question: class and course keys, the question list, the
 * current question's position in that list, and whether answering is allowed. Every value is set
 * once by the constructor and cannot be changed from outside.
 */
using System.Collections.Generic;
using VeldaRel.ViewModel.Other;
using VeldaRel.ViewModel.Question;

namespace VeldaRel.Views.Student.MyClass
{

    /// <summary>
    /// 上下文环境参数
    /// </summary>
    public class AnswerQuestionParam
    {
        public AnswerQuestionParam(int classId, int courseId, IList<TestAnswerInfos> list, int index, bool canAnswer)
        {
            ClassId = classId;
            CourseId = courseId;
            // Only the reference is stored, so later changes to the caller's list show through
            // here.
            List = list;
            Index = index;
            CanAnswer = canAnswer;
        }

        /// <summary>
        /// 班级主键
        /// </summary>
        public int ClassId { get; private set; }

        public int CourseId { get; private set; }

        /// <summary>
        /// 题目列表
        /// </summary>
        public IList<TestAnswerInfos> List { get; private set; }

        /// <summary>
        /// 当前题目在列表中的位置
        /// </summary>
        public int Index { get; private set; }

        public bool CanAnswer { get; private set; }
    }

}
