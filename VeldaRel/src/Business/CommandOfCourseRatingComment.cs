/*
 * Three POST commands for course ratings and comments. All use Uid 54 and none overrides
 * PostParam, so the request body comes from the base Command. The info and add replies go through
 * HandleRequestResult as CourseCommentInfoModel and decimal. The comment list reply is stored as a
 * PagedList<RatingCommentModel> and gets the usual EndPage test.
 */
using System;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取云课件评价评论
    /// </summary>
    public class CommandOfGetCourseCommentInfo : Command
    {
        public CommandOfGetCourseCommentInfo()
        {
            this.Uid = 54;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/GetCourseCommentInfo";
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<CourseCommentInfoModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<CourseCommentInfoModel>>(json);
            this.HandleRequestResult(result);
        }

    }

    /// <summary>
    /// 新增评价评论
    /// </summary>
    public class CommandOfAddRatingComment : Command
    {
        /// <summary>
        /// Shares Uid 54 with the info and list commands and posts to AddCourseComment.
        /// </summary>
        public CommandOfAddRatingComment()
        {
            this.Uid = 54;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/AddCourseComment";
        }

        protected override void HandleResponseContent(string json)
        {
            // The reply payload is read as a decimal; a non-numeric Result in the JSON would make
            // DeserializeObject throw.
            ClientResult<decimal> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<decimal>>(json);
            this.HandleRequestResult(result);
        }

    }

    /// <summary>
    /// 加载云课件评价评论
    /// </summary>
    public class CommandOfLoadRatingCommentList : Command
    {
        public CommandOfLoadRatingCommentList()
        {
            this.Uid = 54;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadCourseComment";
        }

        protected override void HandleResponseContent(string json)
        {
            // There is no thumbnail rewriting here; the page goes straight into Model.
            ClientResult<PagedList<RatingCommentModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<RatingCommentModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
                    // With PageSize 10 and PageIndex 1, 4 comments give EndPage. A full page of
                    // 10, or PageIndex 0, gives Successed.
                    if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                    {
                        this.LoadResult = LoadResult.EndPage;
                    }
                    else
                    {
                        this.LoadResult = LoadResult.Successed;
                    }
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    // A failed reply keeps the server's Message; a null deserialization sets
                    // Failed with no message.
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }

    }
}
