/*
 * Keeps the parent watch-log command's uid and GET setup. It sends the guid instead of a course
 * id, read from a StudentVedioCourseWatchLogParam.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddWatchLogByGuid : CommandOfAddWatchLog
    {
        public override string Uri()
        {
            var param = (StudentVedioCourseWatchLogParam)UriParam;
            return "api/Student/AddClassStudentCourseWatchLogByGuid?classId=" + param.ClassId + "&studentId=" + param.StudentId + "&guid=" + param.Guid;
        }
    }
}
