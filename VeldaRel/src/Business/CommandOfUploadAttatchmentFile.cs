/*
 * Uploads the file path held in DeliveryParam through WebServer.UploadPlanFile. Instead of the
 * normal request flow, it overrides Handle to block on that upload, check for a disconnect marker,
 * and then parse the reply as an UploadCourseModel. Any exception during the upload or parsing is
 * routed to HandleException.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using System;
using System.Net.Http;
using Newtonsoft.Json;
namespace VeldaRel.Business
{
    public class CommandOfUploadAttatchmentFile : Command
    {
        public CommandOfUploadAttatchmentFile()
        {
            Uid = 88;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/FileUpload/UploadLearnPlan";
            return uri;
        }

        /// <summary>
        /// This replaces the base Handle entirely, so the upload call and all error routing happen
        /// inside this method.
        /// </summary>
        public override void Handle()
        {
            try
            {
                // DeliveryParam must be a string or null. Reading .Result blocks the calling
                // thread until the upload task finishes, and a faulted task surfaces as an
                // AggregateException, which the catch below handles.
                string ret = WebServer.UploadPlanFile((string)DeliveryParam).Result;
                // When the upload reports the disconnected marker, Disconnected is set and the
                // method returns early, so the marker text is never fed to JsonConvert.
                if (ret == Common.SiteConst.DisconnectedFlag)
                {
                    Disconnected = true;
                    return;
                }

                var model = JsonConvert.DeserializeObject<ClientResult<UploadCourseModel>>(ret);
                HandleRequestResult(model);
            }
            catch (Exception ex)
            {
                // All failures, including cast, upload and deserialization errors, go through the
                // shared exception handling; nothing is rethrown.
                HandleException(ex);
            }
        }
    }
}
