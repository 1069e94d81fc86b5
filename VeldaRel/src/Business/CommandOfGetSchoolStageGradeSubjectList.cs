/*
 * Loads a CommonStuAndTeaModel for the account id in UriParam with a GET that sends the token, and
 * records it through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetSchoolStageGradeSubjectList : Command
    {
        #region 构造函数
        public CommandOfGetSchoolStageGradeSubjectList()
        {
            Uid = 85;
            WithoutToken = false;//使用Token
            Type = RequestType.Get;
        }
        #endregion

        public override string Uri()
        {
            // UriParam must hold a boxed int; a boxed long or a string throws InvalidCastException
            // when unboxed.
            return "api/Public/GetStageGradeSubjectByAccountId?accountId=" + (int)UriParam;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<CommonStuAndTeaModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
