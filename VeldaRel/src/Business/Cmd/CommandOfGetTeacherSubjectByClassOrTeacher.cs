/*
 * Fetches a class's subjects as a TeacherSubjectListModel with a tokened GET. Both query values
 * come from SubjectInfoInClassParams in UriParam.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 班级科目
    /// </summary>
    public class CommandOfGetTeacherSubjectByClassOrTeacher : Command<ClientResult<TeacherSubjectListModel>>
    {
        public CommandOfGetTeacherSubjectByClassOrTeacher()
        {
            Uid = 123;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = ((SubjectInfoInClassParams)UriParam);
            return string.Format("api/Public/GetTeacherSubjectByClassOrTeacher?classId={0}&teacherId={1}", param.ClassId, param.TeacherId);

        }
    }
}
