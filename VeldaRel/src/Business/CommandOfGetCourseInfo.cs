/*
 * Posts to a fixed Teacher endpoint for course info by guid, and the guid is not part of the URI.
 * The reply is parsed as a ClientResult of CourseInfoModel before HandleRequestResult.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfGetCourseInfo : Command {
        public CommandOfGetCourseInfo() {
            this.Uid = 33;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/Teacher/GetCourseInfoByGuid";
            return uri;
        }

        protected override void HandleResponseContent(string json) {
            ClientResult<CourseInfoModel> result = JsonConvert.DeserializeObject<ClientResult<CourseInfoModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
