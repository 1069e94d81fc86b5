/*
 * Posts without a token for a page of system notices, sharing the SystemNoticeLoadList uid with
 * the new-notice check. It grades the page once the base parse has not failed.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadSystemNoticeList : Command<ClientResult<PagedList<SystemNoticeModel>>>
    {
        public CommandOfLoadSystemNoticeList()
        {
            this.Uid = (int)CmdType.SystemNoticeLoadList;
            this.WithoutToken = true;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/LoadSystemNoticeList";
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<SystemNoticeModel>)Model;
                // For example, PageSize 5 with 5 items gives Successed, and with 2 items gives
                // SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
