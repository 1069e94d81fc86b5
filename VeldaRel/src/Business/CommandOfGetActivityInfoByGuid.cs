/*
 * Posts to api/Activity/GetActivityInfoByGuid with the inherited PostParam body, since Uri takes
 * nothing from UriParam. The reply is read as a ClientResult of CheckActivityInfoModel and handed
 * to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 根据Guid获取随堂检测信息（修改时）
    /// </summary>
    public class CommandOfGetActivityInfoByGuid : Command
    {
        public CommandOfGetActivityInfoByGuid()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is fixed, so every call of this command targets the same endpoint.
            return "api/Activity/GetActivityInfoByGuid";
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CheckActivityInfoModel>>(json);

            HandleRequestResult(result);
        }
    }
}
