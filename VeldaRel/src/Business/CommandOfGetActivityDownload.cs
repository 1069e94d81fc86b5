/*
 * Sends a GET to api/Activity/GetActivityDownload for one activity id and hands the
 * ActivityDownloadInfoModel result to HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetActivityDownload : Command
    {
        public CommandOfGetActivityDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int. A null value or any other type throws on unboxing.
            var id = (int)UriParam;
            // For example, id 42 gives "api/Activity/GetActivityDownload?activityId=42".
            string uri = "api/Activity/GetActivityDownload?activityId=" + id;
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<ActivityDownloadInfoModel>>(json);
            HandleRequestResult(model);
        }
    }
}
