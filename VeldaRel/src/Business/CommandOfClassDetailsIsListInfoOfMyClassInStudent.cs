/*
 * Fetches a class's subject list for a student by GET, then fills in each subject's display name
 * before exposing the list as Model. The class and student ids come from a
 * ClassSubjectListOfStudentParam in the query. On failure, LoadResult is set to Failed, and the
 * server message is copied when the reply parsed.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    public class CommandOfClassDetailsIsListInfoOfMyClassInStudent : Command
    {
        public CommandOfClassDetailsIsListInfoOfMyClassInStudent()
        {
           this.Uid = 23;
           this.WithoutToken = false;
           Type = RequestType.Get;
        }

        public override string Uri()
        {
            ClassSubjectListOfStudentParam param = (ClassSubjectListOfStudentParam)this.UriParam;
            string uri = "api/Student/GetClassSubjectList";

            uri += "?classId=" + param.ClassId + "&studentId=" + param.StudentId;

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<System.Collections.Generic.IList<ClassSubjectModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var infoList = result.Result;
                    foreach (var info in infoList)
                    {
                        // Names come from PublicBusiness.GetSubjectName, looked up by SubjectId,
                        // so they are set here and not taken from the reply. An empty list still
                        // gives Successed with an empty Model.
                        info.SubjectName = PublicBusiness.GetSubjectName(info.SubjectId);
                    }
                    this.Model = infoList;
                    this.LoadResult = Common.LoadResult.Successed;
                }
                else
                {
                    this.LoadResult = Common.LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = Common.LoadResult.Failed;
            }
        }
    }
}
