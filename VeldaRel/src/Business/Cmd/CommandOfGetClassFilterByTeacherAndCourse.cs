/*
 * Fetches the open-class list for a teacher and a course as a list of SchoolFilterModel with a
 * tokened GET.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取教师和课程的公开课班级
    /// </summary>
    public class CommandOfGetClassFilterByTeacherAndCourse : Command<ClientResult<IList<SchoolFilterModel>>>
    {
        public CommandOfGetClassFilterByTeacherAndCourse()
        {
            Uid = 113;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = ((ClassFilterParams)UriParam);
            // For example, AccountId 7 and CourseGuid "g1" give "...?accountId=7&courseGuid=g1".
            return string.Format("api/Public/GetClassFilterByTeacherAndCourse?accountId={0}&courseGuid={1}", param.AccountId, param.CourseGuid);

        }
    }
}
