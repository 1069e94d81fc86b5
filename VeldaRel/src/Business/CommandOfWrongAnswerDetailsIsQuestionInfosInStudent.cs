/*
 * Defines a question-info command for a student's wrong-answer details by passing
 * CmdType.WrongAnswerDetailsInStudent to the shared base constructor, and it adds nothing else.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfWrongAnswerDetailsIsQuestionInfosInStudent : BaseCommandOfGetQuestionInfo
    {

        public CommandOfWrongAnswerDetailsIsQuestionInfosInStudent()
            : base(CmdType.WrongAnswerDetailsInStudent)
        {
        }
    }
}
