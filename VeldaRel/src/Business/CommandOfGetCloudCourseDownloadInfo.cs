/*
 * Fetches download information with a GET to api/Cloud/GetCloudCourseDownload, passing the course
 * id in the query string. The reply is read as a ClientResult of SchoolCourseDownloadModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取云课堂习题包下载信息
    /// </summary>
    public class CommandOfGetCloudCourseDownloadInfo : Command
    {
        public CommandOfGetCloudCourseDownloadInfo()
        {
            this.Uid = 73;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must hold a boxed int: 42 gives courseId=42, while null or any other type
            // makes the unboxing cast throw.
            return "api/Cloud/GetCloudCourseDownload?courseId=" + (int)this.UriParam;
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.SchoolCourseDownloadModel>>(json);

            HandleRequestResult(result);
        }
    }
}
