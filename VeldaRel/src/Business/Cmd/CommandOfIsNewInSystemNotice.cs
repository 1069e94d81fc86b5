/*
 * Asks whether there is a new system notice for an account. It sends a tokenless POST whose only
 * data is the int account id in the query string, and it shares its uid with the system notice
 * list.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfIsNewInSystemNotice : Command<ClientResult<bool>>
    {
        public CommandOfIsNewInSystemNotice()
        {
            this.Uid = (int)CmdType.SystemNoticeLoadList;
            this.WithoutToken = true;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            var accountId = (int)UriParam;
            var result = string.Format("api/Public/IsNewInSystemNotice?accountId={0}", accountId);
            return result;
        }
       
    }
}
