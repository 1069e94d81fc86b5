/*
 * Looks up a display name by third code with a GET that sends no token. The code in UriParam is
 * converted with GetUrlUtf8String first.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetThirdName : Command<ClientResult<string>>
    {

        public CommandOfGetThirdName()
        {
            Uid = 106;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            return string.Format("api/Account/GetThirdName?thirdcode={0}", DradarelStringConverter.GetUrlUtf8String((string)UriParam));
        }
    }
}
