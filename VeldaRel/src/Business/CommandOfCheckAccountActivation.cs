/*
 * Asks the server by GET whether an account is activated and reads the reply as a ClientResult of
 * bool.
 */
using VeldaRel.Business.Params;
using VeldaRel.Bridger;
using Newtonsoft.Json;

namespace VeldaRel.Business {
    public class CommandOfCheckAccountActivation : Command {
        public CommandOfCheckAccountActivation() {
            this.Uid = 46;
            this.WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri() {
            // UriParam is the account name itself, as a string, and it goes through the UTF-8 URL
            // converter before it is appended.
            string param = (string)this.UriParam;
            string uri = "api/Account/IsActivation?account=" + DradarelStringConverter.GetUrlUtf8String(param);
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            var result = JsonConvert.DeserializeObject<Model.ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }
}
