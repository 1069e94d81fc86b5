/*
 * Asks whether device authorization should be shown for an account. UriParam must be the account
 * string, which is URL-encoded into the query of a token-bearing GET.
 */
using System;

using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取是否显示设备授权
    /// </summary>
    public class CommandOfGetIsAuthen : Command<ClientResult<AccountAuthenModel>>
    {
        public CommandOfGetIsAuthen()
        {
            Uid = 82;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Account/GetAuthenInfo?account=" + ((String)UriParam).GetUrlUtf8String();
        }
    }
}
