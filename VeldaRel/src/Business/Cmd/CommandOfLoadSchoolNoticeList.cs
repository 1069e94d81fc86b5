/*
 * Posts for a page of school notices under the LoadNoticeList uid, the same uid the general notice
 * list uses. It grades the page after the base parse.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadSchoolNoticeList : Command<ClientResult<PagedList<SchoolNoticeModel>>>
    {
        public CommandOfLoadSchoolNoticeList()
        {
            this.Uid = (int)CmdType.LoadNoticeList;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolNoticeList";
        }

      
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<SchoolNoticeModel>)Model;
                // A page holding PageSize items or more, or any PageIndex below 1, is Successed.
                // Fewer items, such as 3 of 10, is SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
