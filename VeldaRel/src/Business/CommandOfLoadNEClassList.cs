/*
 * Sends a POST to api/NetEase/LoadNEClassList and reads the reply as a paged list of
 * NEClassListModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfLoadNEClassList : Command
    {
        public CommandOfLoadNEClassList()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path has no query string, and UriParam is not read by this command.
            var uri = "api/NetEase/LoadNEClassList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // This uses PagedList, so the result carries page metadata along with the items.
            var model = JsonConvert.DeserializeObject<ClientResult<PagedList<NEClassListModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
