/*
 * Logs out with a token-bearing GET. UriParam must be the token string, which is URL-encoded into
 * the query, and the reply is a plain ClientResult with no payload.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 登出
    /// </summary>
    public class CommandOfLogout : Command<ClientResult>
    {
        public CommandOfLogout()
        {
            Uid = 3;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            return "api/Account/Logout?token=" + ((String)UriParam).GetUrlUtf8String();
        }
    }
}
