/*
 * Two data kinds: QuestionInfos is 0, AnswerInfos is 1.
 */
namespace VeldaRel.Business
{
    public enum WrongAnswerDataType
    {
        QuestionInfos, AnswerInfos
    }
}
