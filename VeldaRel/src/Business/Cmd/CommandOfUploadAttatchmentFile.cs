/*
 * Uploads a normal courseware file and parses the reply as an UploadCourseModel. Handle replaces
 * the base request flow with a direct call to WebServer.UploadPlanFile, passing the string in
 * DeliveryParam. It blocks on the call's result and either flags a disconnect or hands the reply
 * to HandleResponseContent. Uri still returns the upload path, but here it only labels the log
 * lines.
 */
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using WebServer = VeldaRel.Business.Http.WebServer;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 课件上传(普通课)  
    /// </summary>
    public class CommandOfUploadAttatchmentFile : Command<ClientResult<UploadCourseModel>>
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

        public override void Handle()
        {
            string uri = Uri();
            LogHelper.Write(string.Format("{0} begin", uri));

            try
            {
                // Blocking on .Result makes this call synchronous, so a failure inside the task
                // surfaces here as an AggregateException and goes to HandleException.
                var responseContent = WebServer.Instance().UploadPlanFile((string)DeliveryParam).Result;
                // A disconnect reply skips parsing and sets only Disconnected; the return still
                // runs the finally block, so the end log is written.
                if (responseContent == SiteConst.DisconnectedFlag)
                {
                    Disconnected = true;
                    return;
                }
                HandleResponseContent(responseContent);
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                LogHelper.Write(string.Format("{0} end", uri));
            }
        }
    }
}
