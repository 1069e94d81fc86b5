/*
 * Declares a token-bearing POST to the teacher endpoint that adds a school course by time. The
 * result is a plain ClientResult, and the body comes from the base Command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddSchoolCourseToClassList : Command<ClientResult>
    {
        public CommandOfAddSchoolCourseToClassList()
        {
            this.Uid = (int)CmdType.AddSchoolCourseToClassList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddSchoolCourseByTime";
        }
    }
}
