/*
 * Sends a GET to api/Activity/GetStudentActivityAnswersDownload for one student, question and
 * activity and reads the reply as an ActivityAnswerDownInfoModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetStudentActivityAnswersDownload : Command
    {
        public CommandOfGetStudentActivityAnswersDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a StudentActivityAnswersDownloadParams instance; null fails on the
            // first property read.
            var param = (StudentActivityAnswersDownloadParams)UriParam;
            // The order is StudentId into {0}, QuestionGuid into {1} and ActivityGuid into {2}.
            // The guids are inserted as plain strings, so a null one formats as empty.
            string uri = string.Format("api/Activity/GetStudentActivityAnswersDownload?studentId={0}&questionGuid={1}&activityGuid={2}", param.StudentId, param.QuestionGuid,param.ActivityGuid);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<ActivityAnswerDownInfoModel>>(json);
            HandleRequestResult(model);
        }
    }
}
