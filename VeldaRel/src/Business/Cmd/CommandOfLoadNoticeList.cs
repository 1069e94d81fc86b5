/*
 * Posts for a page of notices and sets LoadResult from whether the page came back full. The
 * optional CmdType argument lets a caller store another uid on the same request.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadNoticeList : Command<ClientResult<PagedList<NoticeModel>>>
    {
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor below, which sets the
        /// same LoadNoticeList uid.
        /// </summary>
        public CommandOfLoadNoticeList(CmdType type = CmdType.LoadNoticeList)
        {
            this.Uid = (int)type;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public CommandOfLoadNoticeList()
        {
            this.Uid = (int)CmdType.LoadNoticeList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/LoadNoticeList";
        }
       
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<NoticeModel>)Model;
                // For example, with PageSize 10, 10 items gives Successed and 4 gives SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
