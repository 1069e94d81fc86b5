/*
 * Posts to a fixed Teacher endpoint that deletes a class course. Nothing comes from UriParam, and
 * the ClientResult reply without payload goes to HandleRequestResult.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfDeleteCourse : Command {
        public CommandOfDeleteCourse() {
            this.Uid = 42;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/DeleteClassCourse";
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }
    }
}
