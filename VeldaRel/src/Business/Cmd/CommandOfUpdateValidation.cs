/*
 * Calls UpdateValidation with type 1 for an account, using the login token. UriParam must be the
 * account string, which is URL-encoded, and the reply carries a string result.
 */
using System;

using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Other;
using VeldaRel.Common.Helper;

using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfUpdateValidation : Command<ClientResult<String>>
    {
        public CommandOfUpdateValidation()
        {
            Uid = 95;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var url = "api/Account/UpdateValidation?account=" + ((String)UriParam).GetUrlUtf8String() + "&type=1";
            return url;
        }
    }
}
