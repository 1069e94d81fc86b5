/*
 * Logs in with third-party credentials for a new account through a GET that sends no token. It
 * builds the same query as the plain third-party login, but uses LoginByThirdOfNewWkAccountParams
 * and the LoginByThirdOfNew path. Softtype is 5 and the device token comes from
 * DeviceManager.UniqueId().
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoginByThirdOfNew : Command<ClientResult<AccountModel>>
    {
        public CommandOfLoginByThirdOfNew()
        {
            Uid = 105;
            WithoutToken = true;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (LoginByThirdOfNewWkAccountParams)UriParam;
            string uri = string.Format("api/Account/LoginByThirdOfNew?thirdcode={0}&account={1}&password={2}&softtype=5&devicetoken={3}",
                DradarelStringConverter.GetUrlUtf8String(param.Thirdcode), DradarelStringConverter.GetUrlUtf8String(param.Account),
                FunConst.GetPasswordConverterString(param.Password), DeviceManager.UniqueId());
            return uri;
        }
    }
}
