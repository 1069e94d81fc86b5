/*
 * Posts to api/Teacher/GetNotationScoreInTeacher with class, course and question ids in the query
 * string. The reply is read as a ClientResult holding a list of NotationModel; the student variant
 * inherits this reading.
 */
using System;
using VeldaRel.Bridger;
using System.Collections.Generic;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取教师端评分列表
    /// </summary>
    public class CommandOfGetNotationScoreInTeacher : Command
    {
        public CommandOfGetNotationScoreInTeacher()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // UriParam must be a GetTeacherNotationParams; for example, classId 3, courseId 5 and
            // questionId 9 give
            // api/Teacher/GetNotationScoreInTeacher?classId=3&courseId=5&questionId=9. A different
            // type makes param null and throws NullReferenceException.
            var param = this.UriParam as GetTeacherNotationParams;
            string uri = "api/Teacher/GetNotationScoreInTeacher?classId=" + param.ClassId + "&courseId=" + param.CourseId + "&questionId=" + param.QuestionId;
            return uri;
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<IList<Model.NotationModel>>>(json);

            HandleRequestResult(result);
        }
    }
}
