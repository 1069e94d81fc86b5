/*
 * Sets the login role for an account through a token-free GET. UriParam must be an
 * UpdateLoginRoleParam. The "D" format writes param.Type as a decimal number, which for an enum is
 * its underlying value rather than its name.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Other;
using VeldaRel.Common.Helper;

using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfUpdateLoginRole : Command<ClientResult>
    {
        public CommandOfUpdateLoginRole()
        {
            Uid = 81;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var param = UriParam as UpdateLoginRoleParam;
            var url = string.Format("api/Account/UpdateLoginRole?account={0}&usertype={1:D}", param.Account.GetUrlUtf8String(), param.Type);
            return url;
        }
    }
}
