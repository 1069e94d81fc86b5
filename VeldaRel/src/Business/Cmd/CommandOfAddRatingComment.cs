/*
 * Declares a token-bearing POST to the course comment endpoint, typed to a decimal result. It
 * shares its uid, AddCourseCommemt, with the comment info and comment list commands.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddRatingComment : Command<ClientResult<decimal>>
    {
        public CommandOfAddRatingComment()
        {
            this.Uid = (int)CmdType.AddCourseCommemt;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddCourseComment";
        }
    }
}
