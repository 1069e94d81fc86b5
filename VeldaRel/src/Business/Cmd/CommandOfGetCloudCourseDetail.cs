/*
 * Fetches one cloud course's detail by GET, using the teacher and course id from a
 * CourseDetailParams. After parsing, it turns the model's relative picture and file names into
 * full addresses from PublicBusiness.RootUrlListModel.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCloudCourseDetail : Command<ClientResult<CourseDetailModel>>
    {
        public CommandOfGetCloudCourseDetail()
        {
            this.Uid = (int)CmdType.CloudCourseDetail;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (CourseDetailParams)UriParam;
            return "api/Cloud/GetCloudCourseDetailByTeacher?teacherId=" + param.TeacherId + "&courseId=" + param.CourseId;
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (CourseDetailModel)Model;
                var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                // If the thumbnail root is blank, PicUrl stays relative. Otherwise the result is
                // root + medium size string + PicUrl, and this happens even when PicUrl is empty.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    url += PicSize.GetSizeString(PicSize.SizeType.Medium);
                    model.PicUrl = url + model.PicUrl;
                }
                // The file root is prefixed without checking whether it is blank, and only when a
                // FileName is present.
                if (!string.IsNullOrWhiteSpace(model.FileName))
                {
                    model.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + model.FileName;
                }
                this.Model = model;
                // Any parse not reported as Failed ends as Successed.
                LoadResult = Enum.LoadResult.Successed;
            }
        }
    }
}
