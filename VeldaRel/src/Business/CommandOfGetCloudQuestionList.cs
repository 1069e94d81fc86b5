/*
 * Fetches cloud questions with a GET to api/Cloud/GetCloudQuestionByTeacher, with the course id
 * taken from UriParam. The reply is read as a ClientResult holding a list of CloudQuestionModel.
 */
using System;
using VeldaRel.Bridger;
using System.Collections.Generic;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;


namespace VeldaRel.Business
{
    /// <summary>
    /// 获取云题库习题列表信息
    /// </summary>
    public class CommandOfGetCloudQuestionList : Command
    {
        public CommandOfGetCloudQuestionList()
        {
            this.Uid = 68;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int. For 7 the path ends in courseId=7, and null or a
            // non-int value throws when unboxed.
            return "api/Cloud/GetCloudQuestionByTeacher?courseId="+(int)this.UriParam;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<IList<Model.CloudQuestionModel>>>(json);

            HandleRequestResult(result);
        }
    }
}
