/*
 * Sends a GET to api/Teacher/GetAttachmentsDownload for a guid and hands the
 * PlanDesignDownloadInfoModel result to HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>获取不同环节课件信息
    /// </summary>
    public class CommandOfGetAttachmentsDownloadInfo : Command
    {
        public CommandOfGetAttachmentsDownloadInfo()
        {
            Uid = 88;
            // The request goes out without a token, unlike the upload-check call to the same
            // Teacher controller.
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // The cast requires a string or null. For example, guid "abc" gives
            // "api/Teacher/GetAttachmentsDownload?guid=abc&type=3".
            string uri = string.Format("api/Teacher/GetAttachmentsDownload?guid={0}&type=3", (string)UriParam);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<PlanDesignDownloadInfoModel>>(json);
            HandleRequestResult(model);
        }
    }
}
