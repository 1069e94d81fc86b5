/*
 * Checks by GET whether an email is already in use by sending the email and the account, then
 * reads the reply as a ClientResult of bool.
 */
using VeldaRel.Bridger;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfCheckEmailUsed : Command {
        public CommandOfCheckEmailUsed() {
            this.Uid = 47;
            this.WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri() {
            VeldaRel.Business.Params.ActivationEmailParam param = (Params.ActivationEmailParam)this.UriParam;
            // Both values go through the UTF-8 URL converter. UriParam must be an
            // ActivationEmailParam, the same type the activation command uses.
            string uri = "api/Account/IsUseEmail?email=" + DradarelStringConverter.GetUrlUtf8String(param.Email) + "&account=" +
                         DradarelStringConverter.GetUrlUtf8String(param.Account);
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            var result = JsonConvert.DeserializeObject<Model.ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }
}
