/*
 * Posts to api/Cloud/AddCloudCourseQuestion with the course Guid in the query string. Only a plain
 * ClientResult, with no payload model, is read from the reply.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 教师发布云课堂——批量添加课程习题数据
    /// </summary>
    public class CommandOfAddCloudCourseQuestion : Command
    {
        public CommandOfAddCloudCourseQuestion()
        {
            this.Uid = 71;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // UriParam must be a string or null. A null value is formatted as empty, giving
            // courseGuid= with no value, while any other type makes the cast throw
            // InvalidCastException.
            string uri = string.Format("api/Cloud/AddCloudCourseQuestion?courseGuid={0}", (string)UriParam);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult>(json);

            HandleRequestResult(result);
        }
    }
}
