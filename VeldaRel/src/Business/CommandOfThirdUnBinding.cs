/*
 * Sends a GET to api/Account/ThirdUnBinding with a third-party code, third account and wk account
 * id, and reads the reply as a ClientResult carrying a Boolean.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace VeldaRel.Business
{

    public class CommandOfThirdUnBinding : Command
    {
        public CommandOfThirdUnBinding()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a ThirdUnBindingParams instance; null fails when Thirdcode is read.
            var param = (ThirdUnBindingParams)UriParam;
            // Thirdcode and ThirdAccount go through GetUrlUtf8String. WkAccountId is formatted
            // directly into {2}.
            string uri = string.Format("api/Account/ThirdUnBinding?thirdcode={0}&thirdaccount={1}&wkaccountid={2}",
                param.Thirdcode.GetUrlUtf8String(), param.ThirdAccount.GetUrlUtf8String(), param.WkAccountId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload is a Boolean; nothing here branches on it, and interpretation is left to
            // HandleRequestResult and callers.
            var model = JsonConvert.DeserializeObject<ClientResult<Boolean>>(json);
            HandleRequestResult(model);
        }
    }
}
