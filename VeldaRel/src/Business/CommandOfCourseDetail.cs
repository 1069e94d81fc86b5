/*
 * Three GET commands that each fetch one course or learning plan by ids placed in the query
 * string. The two course detail commands turn the returned PicUrl into a medium-size thumbnail
 * URL. They also prefix a non-blank FileName with CourseExtendFileUrl, then store the item in
 * Model and mark it Successed. The plan detail reply goes to HandleRequestResult unchanged.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取云课件详情
    /// </summary>
    public class CommandOfGetCloudCourseDetail : Command
    {
        public CommandOfGetCloudCourseDetail()
        {
            this.Uid = 67;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            CourseDetailParams cp = (CourseDetailParams)this.UriParam;
            // UriParam must be a CourseDetailParams. The ids are appended as their string forms,
            // e.g. teacher 8 and course 15 give ...?teacherId=8&courseId=15.
            return "api/Cloud/GetCloudCourseDetailByTeacher?teacherId=" + cp.TeacherId + "&courseId=" + cp.CourseId;
        }
        protected override void HandleResponseContent(string json)
        {
            ClientResult<CourseDetailModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<CourseDetailModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    CourseDetailModel item = result.Result;
                    string rootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    // Only the root URL is checked here, so an empty PicUrl still becomes root
                    // plus the medium size segment.
                    if (!string.IsNullOrWhiteSpace(rootUrl))
                    {
                        rootUrl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                        item.PicUrl = rootUrl + item.PicUrl;
                    }
                    // FileName is prefixed only when it is non-blank, using CourseExtendFileUrl
                    // without checking that root, unlike the thumbnail branch.
                    if (!string.IsNullOrWhiteSpace(item.FileName))
                    {
                        item.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + item.FileName;
                    }
                    this.Model = item;
                    this.LoadResult = LoadResult.Successed;
                }
                else
                {
                    // Unlike the list commands there is no EndPage case: a usable reply is
                    // Successed and anything else is Failed, with Message copied only when the
                    // reply object exists.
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
    /// 获取学校课件详情
    /// </summary>
    public class CommandOfGetResourceCourseDetail : Command
    {
        public CommandOfGetResourceCourseDetail()
        {
            this.Uid = 58;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            CourseDetailParams cp = (CourseDetailParams)this.UriParam;

            // Takes the same CourseDetailParams as the cloud detail, but TeacherId goes out as
            // accountId and courseId comes first.
            return "api/Teacher/GetSchoolCourseDetail?courseId=" + cp.CourseId + "&accountId=" + cp.TeacherId;
        }
        protected override void HandleResponseContent(string json)
        {
            ClientResult<SchoolCourseDetailModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<SchoolCourseDetailModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    SchoolCourseDetailModel item = result.Result;
                    // Post-processing matches the cloud detail: the medium thumbnail prefix is
                    // added when a root exists, and the CourseExtendFileUrl prefix is added to a
                    // non-blank FileName.
                    string rootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(rootUrl))
                    {
                        rootUrl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                        item.PicUrl = rootUrl + item.PicUrl;
                    }
                    if (!string.IsNullOrWhiteSpace(item.FileName))
                    {
                        item.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + item.FileName;
                    }
                    this.Model = item;
                    this.LoadResult = LoadResult.Successed;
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
    /// 获取学案设计详情
    /// </summary>
    public class CommandOfGetPlanDesignDetail : Command
    {
        public CommandOfGetPlanDesignDetail()
        {
            // Uses the same Uid 58 as CommandOfGetResourceCourseDetail, while its route and params
            // differ.
            this.Uid = 58;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            PlanDesignDetailParams cp = (PlanDesignDetailParams)this.UriParam;
            // UriParam must be a PlanDesignDetailParams. LearnPlanId, Type and TeacherId are
            // concatenated with no conversion, unlike the account strings in other commands.
            return "api/Teacher/GetSchoolLearnPlanDetail?learnplanId=" + cp.LearnPlanId + "&type=" + cp.Type + "&teacherId=" + cp.TeacherId;
        }
        protected override void HandleResponseContent(string json)
        {
            ClientResult<PlanDesignDetailModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PlanDesignDetailModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
