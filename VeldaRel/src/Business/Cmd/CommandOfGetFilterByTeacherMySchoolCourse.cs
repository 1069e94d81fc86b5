/*
 * Fetches the filter options for a school resource library with a tokened GET that returns a list
 * of SchoolFilterModel.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取学校资源库的筛选接口
    /// </summary>
    public class CommandOfGetFilterByTeacherMySchoolCourse : Command<ClientResult<IList<SchoolFilterModel>>>
    {
        public CommandOfGetFilterByTeacherMySchoolCourse()
        {
            Uid = 112;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = (SchoolResourceQueryParams)UriParam;
            // For example, AccountId 4 and Type 2 give "...?accountId=4&type=2".
            return string.Format("api/Public/GetFilterByTeacherMySchoolCourse?accountId={0}&type={1}", param.AccountId, param.Type);

        }
    }
}
