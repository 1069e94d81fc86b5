/*
 * Loads one page of notices, as a PagedList of NeNoticeModel, by a POST that sends no token. After
 * the base command parses the reply, it decides whether more pages remain.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadNeNoticeList : Command<ClientResult<PagedList<NeNoticeModel>>>
    {
        public CommandOfLoadNeNoticeList()
        {
            Uid = 102;
            WithoutToken = true;
            Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/NetEase/LoadNENoticeList2";
        }

        /// <summary>
        /// Base parsing must run first, because it sets Model and LoadResult; a failed load keeps
        /// LoadFail.
        /// </summary>
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != LoadResult.LoadFail)
            {
                var items = (PagedList<NeNoticeModel>)Model;
                // HaveMore when PageIndex is below 1 or the page is full, otherwise AllLoaded.
                // With PageSize 20, a page of 20 gives HaveMore and a page of 7 gives AllLoaded.
                LoadResult = items.PageIndex < 1 || items.Items.Count >= items.PageSize ? LoadResult.HaveMore : LoadResult.AllLoaded;
            }
        }
    }
}
