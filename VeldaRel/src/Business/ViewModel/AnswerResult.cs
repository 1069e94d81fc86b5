/*
 * Answer results in which the default value 0 means NotAnswered, not Failed.
 */
namespace VeldaRel.Business.ViewModel
{
    public enum AnswerResult
    {
        Failed = -1,
        NotAnswered = 0,
        Right = 1
    }
}
