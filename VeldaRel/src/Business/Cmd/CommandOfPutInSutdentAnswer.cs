/*
 * Submits a student's answers for a course by POST under the GetCoursePlayInfo uid. Class, course,
 * student and duration come from a PutInSutdentQuestionParam in UriParam and go into the query
 * string. The body is left to the base Command.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfPutInSutdentAnswer : Command<ClientResult<IList<StudentAnswersBackModel>>>
    {
        public CommandOfPutInSutdentAnswer()
        {
            this.Uid = (int)CmdType.GetCoursePlayInfo;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            var param = (PutInSutdentQuestionParam)UriParam;
            var result = "api/Student/PutInSutdentQuestionNew?classId=" + param.ClassId + "&courseId=" + param.CourseId + "&studentId=" + param.StudentId + "&duration=" + param.Duration;

            return result;
        }
    }
}
