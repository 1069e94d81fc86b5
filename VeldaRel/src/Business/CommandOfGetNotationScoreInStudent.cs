/*
 * Reuses CommandOfGetNotationScoreInTeacher, including its reply handling into a list of
 * NotationModel. It points the request at the student endpoint with class, course and student ids.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取学生端评分列表.
    /// </summary>
    public class CommandOfGetNotationScoreInStudent : CommandOfGetNotationScoreInTeacher
    {
        public CommandOfGetNotationScoreInStudent()
        {
            // The base constructor has already set these same values; they are repeated here.
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // UriParam must be a GetNotationInStudentParams; otherwise param is null and the
            // concatenation throws NullReferenceException.
            var param = this.UriParam as GetNotationInStudentParams;
            string uri = "api/Student/GetNotationScoreInStudent?classId=" + param.ClassId + "&courseId=" + param.CourseId + "&studentId=" + param.StudentId;
            return uri;
        }

    }
}
