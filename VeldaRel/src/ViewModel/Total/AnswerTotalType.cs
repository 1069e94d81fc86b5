/*
 * Answer is 1 and NoAnswer is 0, so the default is NoAnswer.
 */
namespace VeldaRel.ViewModel.Total
{
    public enum AnswerTotalType
    {
        NoAnswer = 0,
        Answer = 1
    }
}
