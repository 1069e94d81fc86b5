/*
 * Sends a POST to api/Student/AddWrongTitle and passes the untyped ClientResult reply to
 * HandleRequestResult.
 */
using VeldaRel.Common;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfAddWrongTitle : Command
    {
        public CommandOfAddWrongTitle()
        {
            Uid = 99;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is constant, and UriParam is not consulted.
            var uri = "api/Student/AddWrongTitle";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The non-generic ClientResult is used, so no typed payload is extracted.
            var result = JsonConvert.DeserializeObject<Model.ClientResult>(json);
            HandleRequestResult(result);
        }
    }
}
