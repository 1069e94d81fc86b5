/*
 * Declares a token-bearing POST to the public notice delete endpoint, typed to a bool result.
 * PostParam is not overridden, so the body comes from the base Command.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfDeleteNotice : Command<ClientResult<bool>>
    {

        public CommandOfDeleteNotice()
        {
            this.Uid = (int)CmdType.DeleteNotice;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/DeleteNotice";
        }
        
    }
}
