/*
 * Posts to a fixed Teacher endpoint that updates file info, with no value from UriParam, and
 * passes the ClientResult reply without payload to HandleRequestResult.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfUpdateFileInfo : Command {
        public CommandOfUpdateFileInfo() {
            this.Uid = 34;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/UpdateFileInfo";
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }
    }
}
