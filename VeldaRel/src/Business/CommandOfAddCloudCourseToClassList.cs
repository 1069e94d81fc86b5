/*
 * Posts to a fixed Teacher endpoint that adds a cloud class course. Uri takes nothing from
 * UriParam, and the reply is read as a ClientResult carrying an int before HandleRequestResult
 * processes it.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfAddCloudCourseToClassList : Command {
        public CommandOfAddCloudCourseToClassList() {
            this.Uid = 37;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/AddCloudClassCourse";
            return uri;
        }


        protected override void HandleResponseContent(string json) {
            ClientResult<int> result = JsonConvert.DeserializeObject<ClientResult<int>>(json);
            this.HandleRequestResult(result);
        }
    }
}
