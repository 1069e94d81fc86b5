/*
 * Sends a GET to api/Public/GetFilterByTeacherMyClass using an account and class pair and reads
 * the reply as a list of GradeFilterModel entries.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>班级课件-查询自己班级下课件筛选源
    /// </summary>
    public class CommandOfGetFilterByTeacherMyClass : Command
    {
        public CommandOfGetFilterByTeacherMyClass()
        {
            Uid = 109;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a ClassFilterParams instance. If it is null, reading AccountId
            // throws NullReferenceException.
            var param = (ClassFilterParams)UriParam;

            // AccountId fills {0} and ClassId fills {1}; for example, 7 and 3 give
            // "...?accountId=7&classId=3".
            string uri = string.Format("api/Public/GetFilterByTeacherMyClass?accountId={0}&classId={1}", param.AccountId, param.ClassId);

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The list element type here is GradeFilterModel, while the account-only filter
            // commands use StageFilterModel.
            var model = JsonConvert.DeserializeObject<ClientResult<IList<GradeFilterModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
