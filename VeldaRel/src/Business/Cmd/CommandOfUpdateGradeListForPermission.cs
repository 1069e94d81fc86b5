using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 设置学生在班级中的年级，设置后才能查看班级内容
    /// </summary>
    public class CommandOfUpdateGradeListForPermission : Command<ClientResult>
    {
        public CommandOfUpdateGradeListForPermission()
        {
            // Requires a token and is sent as a GET with every value in the query.
            this.Uid = (int)CmdType.UpdateGradeListForPermission;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        /// <summary>
        /// UriParam must be an UpdateGradeParams, or the cast throws. ClassId, StudentId and
        /// GradeId are concatenated as-is.
        /// </summary>
        public override string Uri()
        {
            var param = (UpdateGradeParams)UriParam;
            return "api/Student/UpdateGradeListForPermission?classId=" + param.ClassId + "&studentId=" + param.StudentId + "&gradeId=" + param.GradeId;
        }
    }
}
