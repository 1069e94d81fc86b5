/*
 * Fetches the school, stage and grade of a teacher as a SchoolStageGradeModel with a tokened GET.
 * UriParam must hold the teacher id as a boxed int.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 根据教师id获取学校学段年级
    /// </summary>
    public class CommandOfGetSchoolStageGradeByTeacherId : Command<ClientResult<SchoolStageGradeModel>>
    {
        public CommandOfGetSchoolStageGradeByTeacherId()
        {
            Uid = 115;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {

            return string.Format("api/Public/GetSchoolStageGradeByTeacherId?teacherid={0}", (int)UriParam);

        }
    }
}
