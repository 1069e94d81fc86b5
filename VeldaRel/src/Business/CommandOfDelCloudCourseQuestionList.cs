/*
 * Posts to api/Cloud/DelCloudCourseQuestionList with the inherited PostParam body. The reply is
 * read as a plain ClientResult and passed to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 教师发布课程——删除习题列表
    /// </summary>
    public class CommandOfDelCloudCourseQuestionList : Command
    {
        public CommandOfDelCloudCourseQuestionList()
        {
            this.Uid = 72;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/DelCloudCourseQuestionList";
        }

        protected override void HandleResponseContent(string json)
        {
            // A reply that is not valid JSON makes DeserializeObject throw before
            // HandleRequestResult runs.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult>(json);

            HandleRequestResult(result);
        }
    }
}
