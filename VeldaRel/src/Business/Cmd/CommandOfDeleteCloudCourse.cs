/*
 * Declares a token-bearing POST to the cloud course delete endpoint, typed to a bool result. It
 * overrides only the path, so the body is decided by the base Command.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfDeleteCloudCourse : Command<ClientResult<bool>>
    {
        public CommandOfDeleteCloudCourse()
        {
            this.Uid = (int)CmdType.DeleteCloudCourse;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/DeleteCloudCourse";
        }
    }
}
