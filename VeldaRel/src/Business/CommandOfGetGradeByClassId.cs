/*
 * Sends a GET to api/Public/GetGradeByClassId2 for a class and subject pair and reads the reply as
 * a list of GradeModel entries.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>学生课件-获取课程类别列表
    /// </summary>
    public class CommandOfGetGradeByClassId : Command
    {
        public CommandOfGetGradeByClassId()
        {
            Uid = 107;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {

            // UriParam must be a ClassSubjectCourseParams instance; null or another type fails
            // before the URI is built.
            var param = (ClassSubjectCourseParams)UriParam;

            // The path ends in GetGradeByClassId2, and the class key is the lowercase "classid";
            // for example, 4 and 9 give "...?classid=4&subjectId=9".
            var uri = string.Format("api/Public/GetGradeByClassId2?classid={0}&subjectId={1}", param.ClassId, param.SubjectId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<IList<GradeModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
