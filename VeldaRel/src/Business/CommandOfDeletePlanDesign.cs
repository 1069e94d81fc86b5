/*
 * Posts to a fixed Teacher endpoint that deletes a learn plan and does not use UriParam. The reply
 * is read as a ClientResult of bool and passed to HandleRequestResult.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfDeletePlanDesign : Command {
        public CommandOfDeletePlanDesign() {
            this.Uid = 42;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/DeleteLearnPlan";
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult<bool> result = JsonConvert.DeserializeObject<ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }
}
