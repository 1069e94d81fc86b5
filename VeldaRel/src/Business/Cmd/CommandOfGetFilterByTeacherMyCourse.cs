/*
 * Fetches a teacher's three-level subject filter with a tokened GET that returns a list of
 * StageFilterModel.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 根据教师id获取学科三级级联
    /// </summary>
    public class CommandOfGetFilterByTeacherMyCourse : Command<ClientResult<IList<StageFilterModel>>>
    {
        public CommandOfGetFilterByTeacherMyCourse()
        {
            Uid = 111;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (CloudCourseQuestionFilterParams)UriParam;
            // This calls the GetFilterByTeacherMyCourse2 path, not one named exactly after the
            // class. Both AccountId and Type come from CloudCourseQuestionFilterParams.
            string uri = string.Format("api/Public/GetFilterByTeacherMyCourse2?accountId={0}&type={1}", param.AccountId, param.Type);
            return uri;
        }
    }
}
