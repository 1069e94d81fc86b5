/*
 * Posts to api/Cloud/GetCloudCourseClassList with the inherited PostParam body. The reply is read
 * as a ClientResult holding a list of ClassListModel, which goes to HandleRequestResult.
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
    /// 获取授课列表
    /// </summary>
    public class CommandOfGetCloudCoursePublishClassList : Command
    {
        public CommandOfGetCloudCoursePublishClassList()
        {
            this.Uid = 69;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/GetCloudCourseClassList";
        }
       

        protected override void HandleResponseContent(string json)
        {
            // The payload is an IList, so the result must be a JSON array or null for
            // deserialization to succeed.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<IList<Model.ClassListModel>>>(json);

            HandleRequestResult(result);
        }
    }
}
