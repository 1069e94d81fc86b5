/*
 * Logs in with third-party credentials and binds them to an existing account, through a GET that
 * sends no token and returns an AccountModel.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoginByThirdOfBinding : Command<ClientResult<AccountModel>>
    {
        public CommandOfLoginByThirdOfBinding()
        {
            Uid = 105;
            WithoutToken = true;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = ((LoginByThirdOfBindingWkAccountParams)UriParam);
            // Both passwords go through FunConst.GetPasswordConverterString, while the codes and
            // account names go through GetUrlUtf8String. Softtype is fixed at 5 and the device
            // token comes from DeviceManager.UniqueId().
            string uri = string.Format("api/Account/LoginByThirdOfBinding?thirdcode={0}&account={1}&password={2}&wkaccount={3}&wkpassword={4}&softtype=5&devicetoken={5}",
                DradarelStringConverter.GetUrlUtf8String(param.Thirdcode), DradarelStringConverter.GetUrlUtf8String(param.Account),
                FunConst.GetPasswordConverterString(param.Password), DradarelStringConverter.GetUrlUtf8String(param.WkAccount),
                FunConst.GetPasswordConverterString(param.WkPassword), DeviceManager.UniqueId());
            return uri;
        }
    }
}
