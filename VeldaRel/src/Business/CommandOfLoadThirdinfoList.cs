/*
 * Sends a POST to api/Account/LoadThirdinfoList and reads the reply as a paged list of
 * AgencyBindingInfoModel entries.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfLoadThirdinfoList : Command
    {
        public CommandOfLoadThirdinfoList()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is fixed, and UriParam is not read.
            var uri = "api/Account/LoadThirdinfoList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // Deserialization failures propagate out of this method because nothing here catches
            // them.
            var model = JsonConvert.DeserializeObject<ClientResult<PagedList<AgencyBindingInfoModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
