/*
 * Sends a GET to api/Public/GetFilterByTeacherMySchoolCourse with an account id and a type value
 * and reads the reply as a list of SchoolFilterModel entries.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>校本课件-查询校本课件筛选源
    /// </summary>
    public class CommandOfGetFilterByTeacherMySchoolCourse : Command
    {
        public CommandOfGetFilterByTeacherMySchoolCourse()
        {
            Uid = 111;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a SchoolResourceQueryParams instance. A null value makes the next
            // line throw when it reads AccountId.
            var param = (SchoolResourceQueryParams)UriParam;
            // AccountId fills {0} and Type fills {1}, each formatted with its default ToString.
            string uri = string.Format("api/Public/GetFilterByTeacherMySchoolCourse?accountId={0}&type={1}", param.AccountId,param.Type);

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The list element type here is SchoolFilterModel, unlike the stage and grade filter
            // commands.
            var model = JsonConvert.DeserializeObject<ClientResult<IList<SchoolFilterModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
