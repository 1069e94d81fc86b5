/*
 * Removes the binding between a third-party login and an account, using a tokened GET that returns
 * a bool.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfThirdUnBinding : Command<ClientResult<bool>>
    {
        public CommandOfThirdUnBinding()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ThirdUnBindingParams)UriParam;
            // The third code and account are converted with GetUrlUtf8String, while WkAccountId is
            // sent as it is.
            string uri = string.Format("api/Account/ThirdUnBinding?thirdcode={0}&thirdaccount={1}&wkaccountid={2}", DradarelStringConverter.GetUrlUtf8String(param.Thirdcode), DradarelStringConverter.GetUrlUtf8String(param.ThirdAccount), param.WkAccountId);
            return uri;
        }
    }
}
