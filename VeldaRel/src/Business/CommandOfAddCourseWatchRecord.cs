/*
 * Sends a POST to api/Public/AddCourseWatchRecord and passes the untyped ClientResult reply to
 * HandleRequestResult.
 */
using VeldaRel.Common;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfAddCourseWatchRecord : Command
    {
        public CommandOfAddCourseWatchRecord()
        {
            Uid = 98;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is constant, and no value from UriParam is added to it.
            var uri = "api/Public/AddCourseWatchRecord";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The non-generic Model.ClientResult is used, so no typed payload is pulled out of
            // this response.
            var result = JsonConvert.DeserializeObject<Model.ClientResult>(json);
            HandleRequestResult(result);
        }
    }
}
