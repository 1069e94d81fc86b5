/*
 * Fetches a course's play information by GET without a token. UriParam is unboxed as the int
 * course id, so any other boxed type throws. The guid variant inherits this setup.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCoursePlayInfo : Command<ClientResult<CoursePlayInfoModel>>
    {

        public CommandOfGetCoursePlayInfo()
        {
            this.Uid = (int)CmdType.GetCoursePlayInfo;
            this.WithoutToken = true;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            return "api/Public/GetCourseInfoById?courseId=" + (int)UriParam;
        }
    }
}
