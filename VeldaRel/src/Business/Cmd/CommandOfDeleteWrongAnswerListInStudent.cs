/*
 * Declares a token-bearing POST to the student endpoint that deletes unanswered items, with a
 * plain ClientResult. Its uid is LoadWrongAnswerListInStudent, shared with the command that loads
 * that list.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfDeleteWrongAnswerListInStudent : Command<ClientResult>
    {

        public CommandOfDeleteWrongAnswerListInStudent()
        {
            this.Uid = (int)CmdType.LoadWrongAnswerListInStudent;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Student/DeleteNoAnswer";
        }
    }
}
