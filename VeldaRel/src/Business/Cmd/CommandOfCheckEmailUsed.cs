/*
 * Asks by GET whether an email is already in use and expects a bool. Email and account are read
 * from an ActivationEmailParam, the type the activation command also uses, and both are encoded
 * with GetUrlUtf8String.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfCheckEmailUsed : Command<ClientResult<bool>>
    {
        public CommandOfCheckEmailUsed()
        {
            this.Uid = (int)CmdType.CheckEmailUsed;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ActivationEmailParam)UriParam;
            return "api/Account/IsUseEmail?email=" + DradarelStringConverter.GetUrlUtf8String(param.Email) + "&account=" + DradarelStringConverter.GetUrlUtf8String(param.Account);
        }
    }
}
