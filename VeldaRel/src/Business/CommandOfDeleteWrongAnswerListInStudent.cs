/*
 * Posts to a fixed Student endpoint that deletes unanswered items. Uri takes no value from
 * UriParam, and the ClientResult reply without payload is passed to HandleRequestResult.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfDeleteWrongAnswerListInStudent : Command
    {
        public CommandOfDeleteWrongAnswerListInStudent()
        {
           this.Uid = 27;
           this.WithoutToken = false;
           Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/DeleteNoAnswer";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }
    }
}
