/*
 * Answer outcomes; Failed is -1, so zero means NotAnswered.
 */
namespace VeldaRel.ViewModel.Other
{
    public enum AnswerResult
    {
        Failed = -1,
        NotAnswered = 0,
        Right = 1
    }
}
