/*
 * Sends a POST to api/NetEase/LoadNENoticeList for a paged notice list. Unlike most commands, it
 * interprets the reply itself instead of calling HandleRequestResult. It sets Model, LoadResult
 * and ErrorMessage directly, and it uses the page size to tell whether more pages may exist.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;
namespace VeldaRel.Business
{
    /// <summary>加载首页通知
    /// </summary>
    public class CommandOfLoadNENoticeList : Command
    {
        public CommandOfLoadNENoticeList()
        {
            Uid = 102;
            WithoutToken = true;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            var uri = "api/NetEase/LoadNENoticeList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<PagedList<NENoticeModel>>>(json);
            // A null deserialization result falls to the final else branch, which marks the load
            // Failed without setting any message.
            if (model != null)
            {
                // Both Success and a non-null Result are required; otherwise the server's Message
                // is copied into ErrorMessage.
                if (model.Success && model.Result != null)
                {
                    Model = model.Result;
                    // The load is Success when PageIndex is below 1 or the page came back full,
                    // and AllLoaded otherwise. For example, PageSize 10 with PageIndex 2 and 7
                    // items gives AllLoaded, 10 items gives Success, and PageIndex 0 always gives
                    // Success.
                    LoadResult = model.Result.PageIndex < 1 || model.Result.Items.Count >= model.Result.PageSize
                                  ? LoadResult.Success
                                  : LoadResult.AllLoaded;
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = model.Message;
                }
            }
            else
            {
                // ErrorMessage is left untouched here because there is no model to read a message
                // from.
                LoadResult = LoadResult.Failed;
            }
        }
    }
}
