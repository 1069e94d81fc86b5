/*
 * Fetches the grade filters for a teacher's lesson plans within one class with a tokened GET that
 * returns a list of GradeFilterModel.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课程备课,我的教案根据班级id筛选条件
    /// </summary>
    public class CommandOfGetFilterByTeacherMyClass : Command<ClientResult<IList<GradeFilterModel>>>
    {
        public CommandOfGetFilterByTeacherMyClass()
        {
            Uid = 110;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = ((ClassCourseFilterParams)UriParam);
            // For example, AccountId 3 and ClassId 9 give "...?accountId=3&classId=9".
            return string.Format("api/Public/GetFilterByTeacherMyClass?accountId={0}&classId={1}", param.AccountId, param.ClassId);

        }
    }
}
