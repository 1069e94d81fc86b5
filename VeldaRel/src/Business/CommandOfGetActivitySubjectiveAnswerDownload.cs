/*
 * Sends a GET to api/Activity/GetActivitySubjectiveAnswerDownload for the guid in UriParam and
 * reads the reply as a ClientResult of ActivityAnswerDownInfoModel.
 */
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>查询主观题学生作答记录
    /// </summary>
    public class CommandOfGetActivitySubjectiveAnswerDownload : Command
    {
        public CommandOfGetActivitySubjectiveAnswerDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a string or null; a non-string value throws InvalidCastException.
            string guid = (string)UriParam;

            // The guid is appended to the query unchanged; null yields "...?guid=".
            string uri = "api/Activity/GetActivitySubjectiveAnswerDownload?guid=" + guid;

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // This uses the same ActivityAnswerDownInfoModel as the per-student answers download
            // command.
            var model = JsonConvert.DeserializeObject<ClientResult<ActivityAnswerDownInfoModel>>(json);
            HandleRequestResult(model);
        }
    }
}
