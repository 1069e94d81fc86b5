/*
 * Posts to api/Cloud/AddActivityQuestionInfo with the inherited PostParam body, since none is
 * overridden here. The reply is read as a ClientResult of CloudQuestionIdAndVersionModel and
 * passed to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 批量添加课程习题数据
    /// </summary>
    public class CommandOfAddActivityQuestionInfo : Command
    {
        public CommandOfAddActivityQuestionInfo()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddActivityQuestionInfo";
        }


        protected override void HandleResponseContent(string json)
        {
            // Malformed JSON makes DeserializeObject throw, and this method does not catch the
            // exception.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CloudQuestionIdAndVersionModel>>(json);

            HandleRequestResult(result);
        }
    }
}
