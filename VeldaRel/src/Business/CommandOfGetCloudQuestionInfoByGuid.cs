/*
 * Posts to api/Cloud/GetCloudQuestionInfoByGuid with the inherited PostParam body. The reply is
 * read as a ClientResult of QuestionVersionInfoModel and passed to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取云课堂课程习题包
    /// </summary>
    public class CommandOfGetCloudQuestionInfoByGuid : Command
    {
        public CommandOfGetCloudQuestionInfoByGuid()
        {
            this.Uid = 15;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is fixed; nothing from UriParam is added to it.
            return "api/Cloud/GetCloudQuestionInfoByGuid";
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.QuestionVersionInfoModel>>(json);

            HandleRequestResult(result);
        }
    }
}
