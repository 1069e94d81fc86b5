/*
 * Sends a GET to api/Account/GetThirdName for a code string and reads the reply as a ClientResult
 * carrying a single string.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfGetThirdName : Command
    {
        public CommandOfGetThirdName()
        {
            Uid = 106;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a non-null string. The cast accepts null, but calling the
            // GetUrlUtf8String extension on it depends on that extension's null handling.
            string uri = string.Format("api/Account/GetThirdName?thirdcode={0}", ((string)UriParam).GetUrlUtf8String());
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload is a plain string, not a model object.
            var model = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            HandleRequestResult(model);
        }
    }
}
