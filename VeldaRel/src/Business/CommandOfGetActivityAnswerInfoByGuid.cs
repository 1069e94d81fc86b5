/*
 * Posts to api/Activity/GetActivityAnswerInfoByGuid with the inherited PostParam body. The reply
 * is read as a ClientResult holding a list of ActivityAnswerInfoModel.
 */
using System;
using VeldaRel.Bridger;
using System.Collections.Generic;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 根据Guid获取随堂检测学生答案(主观题)
    /// </summary>
    public class CommandOfGetActivityAnswerInfoByGuid : Command
    {
        public CommandOfGetActivityAnswerInfoByGuid()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/GetActivityAnswerInfoByGuid";
        }


        protected override void HandleResponseContent(string json)
        {
            // The payload is declared as IList, so a JSON array in the result becomes a list,
            // which may be empty if the array is.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<IList<Model.ActivityAnswerInfoModel>>>(json);

            HandleRequestResult(result);
        }
    }
}
