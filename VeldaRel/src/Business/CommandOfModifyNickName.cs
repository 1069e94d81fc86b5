/*
 * Changes an account's nickname with a GET request. The query carries the account and the new
 * nickname, both run through GetUrlUtf8String, and the string reply goes to HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 修改昵称
    /// </summary>
    public class CommandOfModifyNickName : Command
    {
        public CommandOfModifyNickName()
        {
            this.Uid = 50;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            ModifyNcikNameParam temp = (ModifyNcikNameParam)this.UriParam;
            // UriParam must be a ModifyNcikNameParam; otherwise the cast throws
            // InvalidCastException.
            return "api/Account/UpdateNickName?account=" + DradarelStringConverter.GetUrlUtf8String(temp.Account) + "&nickname=" + DradarelStringConverter.GetUrlUtf8String(temp.NickName);
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<string> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<string>>(json);
            this.HandleRequestResult(result);
        }
    }
}
