/*
 * Sets a password on an account bound to a third-party login, using a tokened GET that returns an
 * int.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfSetPassWordByThird : Command<ClientResult<int>>
    {
        public CommandOfSetPassWordByThird()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ThirdSetWkPasswordParams)UriParam;
            // The third code and third account go through GetUrlUtf8String, and the password
            // through FunConst.GetPasswordConverterString. WkAccountId is sent as it is.
            string uri = string.Format("api/Account/SetPassWordByThird?thirdcode={0}&thirdaccount={1}&accountid={2}&password={3}", DradarelStringConverter.GetUrlUtf8String(param.Thirdcode), DradarelStringConverter.GetUrlUtf8String(param.ThirdAccount), param.WkAccountId, FunConst.GetPasswordConverterString(param.WkPassword));
            return uri;
        }
    }
}
