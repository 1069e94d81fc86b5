using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 分页加载课程评价列表
    /// </summary>
    public class CommandOfLoadCourseCommentDetial : Command<ClientResult<PagedList<CourseCommentListModel>>>
    {
        /// <summary>
        /// Requires a token; the paging body comes from the base Command.
        /// </summary>
        public CommandOfLoadCourseCommentDetial()
        {
            this.Uid = (int)CmdType.LoadCourseCommentDetial;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Course/LoadCourseCommentDetial";
        }

        /// <summary>
        /// A full page, or PageIndex below 1, gives Successed. With PageSize 15, 3 items give
        /// SomeMore.
        /// </summary>
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<CourseCommentListModel>)Model;
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
