/*
 * Holds three paged list commands, one delete command and two Relevant subclasses, each fixing its
 * route, POST mode and token use in the constructor. Each list command copies DeliveryParam into a
 * new params object and posts it. It then deserializes a ClientResult wrapping a PagedList. For
 * the two course lists, thumbnail URLs are made absolute before the page is stored in Model. Every
 * list reply sets LoadResult to EndPage, Successed or Failed by the same page-size test. The two
 * Relevant classes reuse a parent's route, body and reply handling and change only Uid.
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
    /// 获取云课件列表
    /// </summary>
    public class CommandOfGetCloudCourseList : Command
    {
        /// <summary>
        /// Subclass constructors run after this one, so CommandOfGetRelevantCloudCourseList ends
        /// with Uid 79 while keeping these other values.
        /// </summary>
        public CommandOfGetCloudCourseList()
        {
            this.Uid = 65;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Cloud/LoadCloudCourseList";
        }

        public override object PostParam()
        {
            CloudCourseParams cp = (CloudCourseParams)this.DeliveryParam;
            // Only KeyWord passes through GetUrlUtf8String; paging, id and CourseTypes values are
            // copied unchanged. DeliveryParam must be a CloudCourseParams, or the cast throws
            // InvalidCastException.
            CloudCourseParams cp2 = new CloudCourseParams
            {
                PageIndex = cp.PageIndex,
                PageSize = cp.PageSize,
                TeacherId = cp.TeacherId,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(cp.KeyWord),
                SchoolStageId = cp.SchoolStageId,
                GradeId = cp.GradeId,
                SubjectId = cp.SubjectId,
                CourseTypes = cp.CourseTypes
            };
            return cp2;
        }

        protected override void HandleResponseContent(string json)
        {
            // A null result, such as a JSON null body, ends in Failed with no ErrorMessage. A
            // reply with Success false or no Result ends in Failed and carries the server's
            // Message.
            ClientResult<PagedList<CloudCourseListItemModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<CloudCourseListItemModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    // Thumbnails are rewritten only when a root URL is configured; otherwise
                    // PicUrl stays as the server sent it.
                    string rootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(rootUrl))
                    {
                        // The small size segment is appended once, before the loop, so each item
                        // gets root + segment + its own PicUrl, e.g. root R, segment S and "a.png"
                        // give R + S + "a.png".
                        rootUrl += PicSize.GetSizeString(PicSize.SizeType.Small);
                        // Items with a null or whitespace PicUrl are skipped, so they never become
                        // a bare prefix.
                        foreach (CloudCourseListItemModel item in result.Result.Items.Where(t => !string.IsNullOrWhiteSpace(t.PicUrl)))
                        {
                            item.PicUrl = rootUrl + item.PicUrl;
                        }
                    }
                    this.Model = result.Result;
                    // EndPage marks a short page past index 0. With PageSize 20 and PageIndex 3, 7
                    // items give EndPage and 20 items give Successed. PageIndex 0 always gives
                    // Successed, whatever the count.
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
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }

    }

    /// <summary>
    /// 删除云课件
    /// </summary>
    public class CommandOfDeleteCloudCourse : Command
    {
        /// <summary>
        /// This class has no PostParam override, so the body comes from the base Command; the reply
        /// is read as ClientResult&lt;bool&gt;.
        /// </summary>
        public CommandOfDeleteCloudCourse()
        {
            this.Uid = 66;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/DeleteCloudCourse";
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<bool> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }

    /// <summary>
    /// 获取资源池课件列表
    /// </summary>
    public class CommandOfGetResourceCourseList : Command
    {
        public CommandOfGetResourceCourseList()
        {
            this.Uid = 57;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolCourseList2";
        }

        /// <summary>
        /// Copies the filter, sort, time range and CourseTypes fields into a new
        /// ResourcePoolCourseParams; KeyWord is the only value run through GetUrlUtf8String.
        /// </summary>
        public override object PostParam()
        {
            ResourcePoolCourseParams rp = (ResourcePoolCourseParams)this.DeliveryParam;
            ResourcePoolCourseParams rp2 = new ResourcePoolCourseParams
            {
                PageIndex = rp.PageIndex,
                PageSize = rp.PageSize,
                TeacherId = rp.TeacherId,
                SubjectId = rp.SubjectId,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(rp.KeyWord),
                SchoolId = rp.SchoolId,
                SchoolStageId = rp.SchoolStageId,
                GradeId = rp.GradeId,
                SortType = rp.SortType,
                SearchType = rp.SearchType,
                StartTime = rp.StartTime,
                EndTime = rp.EndTime,
                CourseTypes = rp.CourseTypes
            };
            return rp2;
        }

        protected override void HandleResponseContent(string json)
        {
            // Handled like the cloud list reply: small thumbnails are prefixed when a root URL
            // exists, then the same EndPage test runs on PageIndex, item count and PageSize.
            ClientResult<PagedList<SchoolCourseListItemModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<SchoolCourseListItemModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    string rootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(rootUrl))
                    {
                        rootUrl += PicSize.GetSizeString(PicSize.SizeType.Small);
                        foreach (SchoolCourseListItemModel item in result.Result.Items.Where(t => !string.IsNullOrWhiteSpace(t.PicUrl)))
                        {
                            item.PicUrl = rootUrl + item.PicUrl;
                        }
                    }
                    this.Model = result.Result;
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
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }

    }

    /// <summary>
    /// 获取学案设计列表
    /// </summary>
    public class CommandOfGetPlanDesignList : Command
    {
        /// <summary>
        /// Shares Uid 57 and ResourcePoolCourseParams with CommandOfGetResourceCourseList but posts
        /// to LoadSchoolLearnPlan.
        /// </summary>
        public CommandOfGetPlanDesignList()
        {
            this.Uid = 57;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolLearnPlan";
        }

        public override object PostParam()
        {
            ResourcePoolCourseParams rp = (ResourcePoolCourseParams)this.DeliveryParam;
            // CourseTypes is not copied here, so that field stays at its default in the posted
            // body even when it is set on DeliveryParam.
            ResourcePoolCourseParams rp2 = new ResourcePoolCourseParams
            {
                PageIndex = rp.PageIndex,
                PageSize = rp.PageSize,
                TeacherId = rp.TeacherId,
                SchoolId = rp.SchoolId,
                SchoolStageId = rp.SchoolStageId,
                GradeId = rp.GradeId,
                SubjectId = rp.SubjectId,
                SortType = rp.SortType,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(rp.KeyWord),
                SearchType = rp.SearchType,
                StartTime = rp.StartTime,
                EndTime = rp.EndTime,
            };
            return rp2;
        }

        protected override void HandleResponseContent(string json)
        {
            // Plan pages get no thumbnail rewrite; the result goes straight into Model and follows
            // the same EndPage rule as the course lists.
            ClientResult<PagedList<SchoolLearnPlanInfoModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<SchoolLearnPlanInfoModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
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
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }

    }

    /// <summary>
    /// 获取关联云课件列表
    /// </summary>
    public class CommandOfGetRelevantCloudCourseList : CommandOfGetCloudCourseList
    {
        /// <summary>
        /// Runs after the parent constructor, so only Uid changes, to 79. The route, PostParam with
        /// CloudCourseParams and thumbnail handling are all inherited.
        /// </summary>
        public CommandOfGetRelevantCloudCourseList()
        {
            this.Uid = 79;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
    }

    /// <summary>
    /// 获取关联资源列表
    /// </summary>
    public class CommandOfGetRelevantResourceCourseList : CommandOfGetResourceCourseList
    {
        /// <summary>
        /// Same pattern over CommandOfGetResourceCourseList: Uid becomes 79, and the
        /// LoadSchoolCourseList2 route, body and reply handling are inherited.
        /// </summary>
        public CommandOfGetRelevantResourceCourseList()
        {
            this.Uid = 79;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
    }
}
