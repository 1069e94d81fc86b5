using System;
namespace VeldaRel.Business.Enum
{
    /// <summary>
    /// No member is 0, so default(WrongQuestionType) is neither Wrong nor NoAnswer.
    /// </summary>
    public enum WrongQuestionType
    {
        /// <summary>
        /// 题目错误
        /// </summary>
        Wrong = 1,
        /// <summary>
        /// 未作答
        /// </summary>
        NoAnswer = 2
    }
}
