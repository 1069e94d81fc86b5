/*
 * Fetches school course download information with a GET to api/Teacher/GetSchoolCourseDownload.
 * The reply is read as a ClientResult of CloudCourseDownloadModel and passed to
 * HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取学校课程习题包下载信息
    /// </summary>
    public class CommandOfGetSchoolCourseDownloadInfo : Command
    {
        public CommandOfGetSchoolCourseDownloadInfo()
        {
            this.Uid = 73;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a SchoolCourseDownloadParams, or param is null and the
            // concatenation throws. The accountId key is filled from TeacherId; for example,
            // CourseId 4 and TeacherId 8 give courseId=4&accountId=8.
            var param = this.UriParam as SchoolCourseDownloadParams;
            return "api/Teacher/GetSchoolCourseDownload?courseId=" + param.CourseId + "&accountId="+param.TeacherId;
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CloudCourseDownloadModel>>(json);

            HandleRequestResult(result);
        }
    }
}
