/*
 * Inherits the cloud question list command and changes its uid and path. It requests a course's
 * questions, unboxing UriParam as the int course id.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetResourceQuestionList : CommandOfGetCloudQuestionList
    {
        public CommandOfGetResourceQuestionList()
        {
            this.Uid = (int)CmdType.LoadResourceQuestionList;
        }
        public override string Uri()
        {
            
            return "api/Question/GetQuestionByCourse?courseId="+ (int)UriParam;
        }
    }
}
