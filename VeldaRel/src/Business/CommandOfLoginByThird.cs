/*
 * Sends a GET to api/Account/LoginByThird with a code, account and password taken from
 * LoginByThirdParams. The call is made without a token, and the reply is read as an AccountModel.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Config;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace VeldaRel.Business
{

    public class CommandOfLoginByThird : Command
    {
        public CommandOfLoginByThird()
        {
            Uid = 105;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a LoginByThirdParams instance; null fails on the first property
            // read.
            var param = (LoginByThirdParams)UriParam;
            // The code and account go through GetUrlUtf8String and the password through
            // GetPasswordConverterString. The softtype value is fixed at 5, and devicetoken comes
            // from DeviceManager.UniqueId() without further conversion.
            string uri = string.Format("api/Account/LoginByThird?thirdcode={0}&account={1}&password={2}&softtype=5&devicetoken={3}",
                  param.Thirdcode.GetUrlUtf8String(), param.Account.GetUrlUtf8String(), param.Password.GetPasswordConverterString(), DeviceManager.UniqueId());
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The reply has the same AccountModel shape as the other third-party login commands.
            var model = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(json);
            HandleRequestResult(model);
        }
    }
}
