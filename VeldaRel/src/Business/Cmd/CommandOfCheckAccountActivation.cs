/*
 * Asks by GET whether an account is activated and expects a bool. UriParam must be the account
 * string itself, which is URL-encoded through GetUrlUtf8String before it is appended.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfCheckAccountActivation : Command<ClientResult<bool>>
    {
        public CommandOfCheckAccountActivation()
        {
            this.Uid = (int)CmdType.CheckAccountActivation;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            return @"api/Account/IsActivation?account=" + DradarelStringConverter.GetUrlUtf8String((string)UriParam);
        }
    }
}
