/*
 * Sends a GET to api/NetEase/NECreateAccount for an account id and reads the reply as a
 * NetEaseModel.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfNECreateAccount : Command
    {
        public CommandOfNECreateAccount()
        {
            Uid = 100;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int; null or any other type throws on unboxing.
            var id = (int)UriParam;
            // For example, id 20 gives "api/NetEase/NECreateAccount?accountId=20".
            string uri = string.Format("api/NetEase/NECreateAccount?accountId={0}", id);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload type is NetEaseModel, unlike the other NetEase commands, which return
            // class or list models.
            var model = JsonConvert.DeserializeObject<ClientResult<NetEaseModel>>(json);
            HandleRequestResult(model);
        }
    }
}
