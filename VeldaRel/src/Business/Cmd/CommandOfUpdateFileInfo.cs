/*
 * Declares a token-bearing POST that updates file information, with a plain ClientResult. The body
 * is supplied by the base Command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfUpdateFileInfo : Command<ClientResult>
    {
        public CommandOfUpdateFileInfo()
        {
            this.Uid = (int)CmdType.UpdateFileInfo;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/UpdateFileInfo";
        }
    }
}
