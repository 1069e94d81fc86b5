/*
 * Loads the root URL list from the public API with a token-free GET. The reply parses into
 * RootUrlListModel.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetRootUrlList : Command<ClientResult<RootUrlListModel>>
    {
        public CommandOfGetRootUrlList()
        {
            Uid = 4;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Public/GetRootUrlList";
        }
    }
}
