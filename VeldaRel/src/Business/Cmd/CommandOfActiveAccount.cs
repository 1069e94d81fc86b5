/*
 * Sends a token-bearing GET that activates an account; UriParam must be an ActivationEmailParam,
 * or the cast throws.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfActiveAccount : Command<ClientResult<string>>
    {

        public CommandOfActiveAccount()
        {
            this.Uid = (int)CmdType.ActiveAccount;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ActivationEmailParam)UriParam;
            // Account and email pass through GetUrlUtf8String, but the password goes through
            // FunConst.GetPasswordConverterString instead.
            var path = $@"api/Account/ActiveAccount2?account={DradarelStringConverter.GetUrlUtf8String(param.Account)}&email={DradarelStringConverter.GetUrlUtf8String(param.Email)}&password={FunConst.GetPasswordConverterString(param.Passowrd)}";
            return path;
        }
    }
}
