/*
 * Posts to api/Cloud/DeleteCloudQuestionList with the inherited PostParam body. The reply is read
 * as a ClientResult of bool, which goes to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using Newtonsoft.Json;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 删除云习题列表
    /// </summary>
    public class CommandOfDeleteCloudQuestionList : Command
    {
        public CommandOfDeleteCloudQuestionList()
        {
            this.Uid = 97;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Cloud/DeleteCloudQuestionList";
        }
        protected override void HandleResponseContent(string json)
        {
            // Unlike the activity list deletion, this reply is read with a bool payload rather
            // than as a plain ClientResult.
            var result = JsonConvert.DeserializeObject<Model.ClientResult<bool>>(json);
            HandleRequestResult(result);
        }
    }
}
