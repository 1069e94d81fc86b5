/*
 * Declares a token-bearing POST that deletes a class course, with a plain ClientResult. Its
 * DeleteCourse uid is also set by the plan design delete command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfDeleteCourse : Command<ClientResult>
    {
        public CommandOfDeleteCourse()
        {
            this.Uid = (int)CmdType.DeleteCourse;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/DeleteClassCourse";
        }
    }
}
