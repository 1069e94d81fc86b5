/*
 * Logs a student's course view with a token-bearing GET. The class, student and course ids come
 * from a StudentCourseWatchLogParam in UriParam. The account-watch and guid variants inherit these
 * constructor settings and replace only Uri.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddWatchLog : Command<ClientResult>
    {
        public CommandOfAddWatchLog()
        {
            this.Uid = (int)CmdType.AddStudentWatchVedioLog;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (StudentCourseWatchLogParam)UriParam;
            return "api/Student/AddClassStudentCourseWatchLog?classId=" + param.ClassId + "&studentId=" + param.StudentId + "&courseId=" + param.CourseId;
        }
    }
}
