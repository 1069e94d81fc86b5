/*
 * Declares a token-bearing POST for a course's comment summary, typed to CourseCommentInfoModel.
 * It uses the AddCourseCommemt uid, like the add and list comment commands.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCourseCommentInfo : Command<ClientResult<CourseCommentInfoModel>>
    {
        public CommandOfGetCourseCommentInfo()
        {
            this.Uid = (int)CmdType.AddCourseCommemt;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/GetCourseCommentInfo";
        }
    }
}
