/*
 * Sends a GET to api/Account/SetPassWordByThird with a third-party code, third account, wk account
 * id and new password. The reply is read as a ClientResult carrying an int. The server's message
 * is then kept as ErrorMessage.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace VeldaRel.Business
{

    public class CommandOfSetPassWordByThird : Command
    {
        public CommandOfSetPassWordByThird()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a ThirdSetWkPasswordParams instance; a null value throws on the
            // first property read.
            var param = (ThirdSetWkPasswordParams)UriParam;
            // Both names go through GetUrlUtf8String and the password through
            // GetPasswordConverterString. WkAccountId is formatted as is.
            string uri = string.Format("api/Account/SetPassWordByThird?thirdcode={0}&thirdaccount={1}&accountid={2}&password={3}",
                param.Thirdcode.GetUrlUtf8String(), param.ThirdAccount.GetUrlUtf8String(), param.WkAccountId, param.WkPassword.GetPasswordConverterString());
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<int>>(json);
            // HandleRequestResult runs first, so the assignment below wins over any ErrorMessage
            // it set.
            HandleRequestResult(model);
            if (model != null)
            {
                // The server's Message is stored whether the call succeeded or not, so callers can
                // show it in both cases. A null model leaves ErrorMessage as HandleRequestResult
                // left it.
                ErrorMessage = model.Message;
            }
        }
    }
}
