/*
 * Fetches the subject-and-grade cascade for a class with a tokened GET that returns a list of
 * GradeFilterOfSubjectModel.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 根据班级id获取学科年级三级级联 
    /// </summary>
    public class CommandOfGetGradeByClassId : Command<ClientResult<IList<GradeFilterOfSubjectModel>>>
    {
        public CommandOfGetGradeByClassId()
        {
            Uid = 108;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = ((ClassSubjectCourseParams)UriParam);
            // This calls the GetGradeByClassId3 path with four values from
            // ClassSubjectCourseParams, in this order: class, subject, study status, student.
            return string.Format("api/Public/GetGradeByClassId3?classid={0}&subjectId={1}&studyStatus={2}&studentId={3}", param.ClassId, param.SubjectId, param.StudyStatus, param.StudentId);

        }
    }
}
