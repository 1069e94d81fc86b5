using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 学生进入班级前是否需要先选择年级
    /// </summary>
    public class CommandOfIsNeedSetGrade : Command<ClientResult<bool>>
    {
        public CommandOfIsNeedSetGrade()
        {
            // Requires a token. It pairs with CommandOfUpdateGradeListForPermission, which sets
            // the grade this checks for.
            this.Uid = (int)CmdType.IsNeedSetGrade;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        /// <summary>
        /// UriParam must be a ClassIsNeedSetGradeParams, or the cast throws.
        /// </summary>
        public override string Uri()
        {
            var param = (ClassIsNeedSetGradeParams)UriParam;
            return "api/Student/IsNeedSetGrade?classId=" + param.ClassId + "&studentId=" + param.StudentId;
        }
    }
}
