/*
 * Posts for a page of course comments under the AddCourseCommemt uid. Unless the base parse
 * failed, it marks the load Successed or SomeMore from the page.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadRatingCommentList : Command<ClientResult<PagedList<RatingCommentModel>>>
    {
        public CommandOfLoadRatingCommentList()
        {
            this.Uid = (int)CmdType.AddCourseCommemt;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadCourseComment";
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<RatingCommentModel>)Model;
                // PageIndex 0 gives Successed whatever the count. PageIndex 1 and PageSize 8 with
                // 5 items gives SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
