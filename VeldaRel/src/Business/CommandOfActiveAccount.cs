/*
 * Builds a GET URI that asks the server to activate an account, then passes the string-typed
 * ClientResult reply to HandleRequestResult.
 */
using VeldaRel.Bridger;
using VeldaRel.Common;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfActiveAccount : Command {
        public CommandOfActiveAccount() {
            this.Uid = 48;
            this.WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri() {
            VeldaRel.Business.Params.ActivationEmailParam param = (Params.ActivationEmailParam)this.UriParam;
            // Account and email go through the UTF-8 URL converter, and the password goes through
            // FunConst's own converter. string.Format fills them in the order account, email,
            // password. UriParam must be an ActivationEmailParam.
            string uri = string.Format("api/Account/ActiveAccount2?account={0}&email={1}&password={2}", DradarelStringConverter.GetUrlUtf8String(param.Account), DradarelStringConverter.GetUrlUtf8String(param.Email), FunConst.GetPasswordConverterString(param.Passowrd));
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            var result = JsonConvert.DeserializeObject<Model.ClientResult<string>>(json);
            this.HandleRequestResult(result);
        }
    }
}
