/*
 * Reuses BaseCommandOfGetQuestionInfo, passing WrongAnswerDetailsInStudent as the command type to
 * its constructor.
 */
namespace VeldaRel.Business.Cmd
{
    public class CommandOfWrongAnswerDetailsIsQuestionInfosInStudent : BaseCommandOfGetQuestionInfo
    {
        public CommandOfWrongAnswerDetailsIsQuestionInfosInStudent()
            : base(CmdType.WrongAnswerDetailsInStudent)
        {
        }
    }
}
