/*
 * Sends a GET to api/Public/GetFilterByTeacherMyCourse for an account id and reads the reply as a
 * list of StageFilterModel entries.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>我的课件-查询我的课件筛选源
    /// </summary>
    public class CommandOfGetFilterByTeacherMyCourse : Command
    {
        public CommandOfGetFilterByTeacherMyCourse()
        {
            Uid = 110;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must unbox to int. For example, 12 gives
            // "...GetFilterByTeacherMyCourse?accountId=12".
            string uri = string.Format("api/Public/GetFilterByTeacherMyCourse?accountId={0}",(int)UriParam);

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // This is the same list shape as the student wrong-question filter, so both replies
            // can be consumed the same way.
            var model = JsonConvert.DeserializeObject<ClientResult<IList<StageFilterModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
