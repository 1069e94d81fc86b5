/*
 * Posts to a fixed Teacher school-course endpoint and takes nothing from UriParam. The reply is
 * read as a ClientResult without payload and passed to HandleRequestResult.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfAddSchoolCourseToClassList : Command {
        public CommandOfAddSchoolCourseToClassList() {
            this.Uid = 38;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/AddSchoolCourse2";
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }
    }
}
