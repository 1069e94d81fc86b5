/*
 * Posts to api/Activity/DeleteActivityList with the inherited PostParam body and reads the reply
 * as a plain ClientResult without a payload.
 */
using System;
using VeldaRel.Bridger;
using Newtonsoft.Json;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 删除随堂检测列表
    /// </summary>
    public class CommandOfDeleteActivityList : Command
    {
        public CommandOfDeleteActivityList()
        {
            this.Uid = 90;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Activity/DeleteActivityList";
        }

        protected override void HandleResponseContent(string json)
        {
            // Parsing comes first, so a parse failure throws here and HandleRequestResult is never
            // reached.
            var result = JsonConvert.DeserializeObject<Model.ClientResult>(json);
            HandleRequestResult(result);
        }
    }
}
