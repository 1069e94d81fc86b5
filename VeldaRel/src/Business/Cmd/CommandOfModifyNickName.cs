/*
 * Changes an account's nickname by a token-bearing GET and expects a string result. Account and
 * nickname come from a ModifyNcikNameParam in UriParam, and both are URL-encoded with
 * GetUrlUtf8String before going into the query string.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfModifyNickName : Command<ClientResult<string>>
    {

        public CommandOfModifyNickName()
        {
            this.Uid = (int)CmdType.ModifyNickName;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ModifyNcikNameParam)UriParam;
            return "api/Account/UpdateNickName?account=" + DradarelStringConverter.GetUrlUtf8String(param.Account) + "&nickname=" + DradarelStringConverter.GetUrlUtf8String(param.NickName);
        }
    }
}
