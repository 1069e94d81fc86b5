/*
 * Sends a POST to api/NetEase/LoadNEPersonList and reads the reply as a paged list of
 * NEPersonClassListModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfLoadNEPersonList : Command
    {
        public CommandOfLoadNEPersonList()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is fixed, and no query is built from UriParam.
            var uri = "api/NetEase/LoadNEPersonList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The same paged-list shape as the class list is used, with NEPersonClassListModel as
            // the item type.
            var model = JsonConvert.DeserializeObject<ClientResult<PagedList<NEPersonClassListModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
