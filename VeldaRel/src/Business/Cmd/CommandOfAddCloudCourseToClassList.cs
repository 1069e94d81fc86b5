/*
 * Declares a token-bearing POST to a fixed teacher endpoint, typed to an int result. It overrides
 * only the path, so the request body comes from the base Command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddCloudCourseToClassList : Command<ClientResult<int>>
    {

        public CommandOfAddCloudCourseToClassList()
        {
            this.Uid = (int)CmdType.AddCloudCourseToClassList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddCloudClassCourseByTime";
        }
    }
}
