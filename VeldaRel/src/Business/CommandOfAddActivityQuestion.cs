/*
 * Reuses CommandOfAddCloudQuestion but posts to api/Activity/AddActivityQuestion. The body comes
 * from whatever PostParam it inherits, and the reply is read as a ClientResult of
 * CloudQuestionIdAndVersionModel.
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
    public class CommandOfAddActivityQuestion : CommandOfAddCloudQuestion
    {
        public CommandOfAddActivityQuestion()
        {
            // These assignments run after the base class constructor, so they replace any Uid,
            // token flag or request type it set.
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddActivityQuestion";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CloudQuestionIdAndVersionModel>>(json);

            HandleRequestResult(result);
        }
    }
}
