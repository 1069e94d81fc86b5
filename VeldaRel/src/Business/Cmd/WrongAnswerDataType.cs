/*
 * Selects question or answer data; QuestionInfos is 0, the default.
 */
namespace VeldaRel.Business.Cmd
{
    public enum WrongAnswerDataType
    {
        QuestionInfos = 0,
        AnswerInfos
    }
}
