/*
 * Posts to api/Cloud/GetCloudCourseInfoByGuid3 with the inherited PostParam body. The reply is
 * read as a ClientResult of CloudCourseInfoModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;


namespace VeldaRel.Business
{
    /// <summary>
    /// 教师发布云课堂——获取课程详细信息
    /// </summary>
    public class CommandOfGetCloudCourseInfo : Command
    {
        public CommandOfGetCloudCourseInfo()
        {
            this.Uid = 71;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // Uri takes nothing from UriParam, so this path is the same for every call.
            return "api/Cloud/GetCloudCourseInfoByGuid3";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CloudCourseInfoModel>>(json);

            HandleRequestResult(result);
        }
    }
}
