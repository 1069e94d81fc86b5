/*
 * Declares a token-bearing POST that fetches course information by guid, typed to CourseInfoModel.
 * The body is supplied by the base Command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCourseInfo : Command<ClientResult<CourseInfoModel>>
    {
        public CommandOfGetCourseInfo()
        {
            this.Uid = (int)CmdType.CourseInfo;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/GetCourseInfoByGuid";
        }
    }
}
