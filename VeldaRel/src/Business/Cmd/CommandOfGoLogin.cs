/*
 * Logs in without a token through LoginBySoft2. The query carries the encoded account, the
 * password after FunConst.GetPasswordConverterString, the fixed softtype 5 and the device id from
 * DeviceManager.UniqueId(). UriParam must be a LoginParams.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Other;
using VeldaRel.Common.Helper;

using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGoLogin : Command<ClientResult<AccountModel>>
    {
        public CommandOfGoLogin()
        {
            Uid = 2;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var param = UriParam as LoginParams;
            var url = "api/Account/LoginBySoft2?account="
                + param.Account.GetUrlUtf8String()
                + "&password=" + FunConst.GetPasswordConverterString(param.Password)
                + "&softtype=5"
                + "&devicetoken=" + DeviceManager.UniqueId();
            return url;
        }
    }
}
