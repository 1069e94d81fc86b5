/*
 * Posts to api/Activity/AddStudentActivityAnswers2 using the inherited PostParam body. The reply
 * is read as a plain ClientResult, with no payload model, before being handed to
 * HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 添加随堂检测学生答题记录
    /// </summary>
    public class CommandOfAddStudentActivityAnswers : Command
    {
        public CommandOfAddStudentActivityAnswers()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddStudentActivityAnswers2";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult>(json);

            HandleRequestResult(result);
        }
    }
}
