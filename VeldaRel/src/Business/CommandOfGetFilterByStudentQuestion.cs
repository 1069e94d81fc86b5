/*
 * Sends a GET to api/Public/GetFilterByStudentQuestion for an account id and reads the reply as a
 * list of StageFilterModel filter entries.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>查询学生错题筛选源
    /// </summary>
    public class CommandOfGetFilterByStudentQuestion : Command
    {
        public CommandOfGetFilterByStudentQuestion()
        {
            Uid = 108;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int, or unboxing throws. For example, 5 gives
            // "...GetFilterByStudentQuestion?accountId=5".
            string uri = string.Format("api/Public/GetFilterByStudentQuestion?accountId={0}", (int)UriParam);

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload is a list, so a caller consuming the result gets an IList of
            // StageFilterModel, not a single item.
            var model = JsonConvert.DeserializeObject<ClientResult<IList<StageFilterModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
