/*
 * Uploads a class image from a stream and parses the reply as an UploadCourseModel. Handle skips
 * the base request flow and calls WebServer.UploadClassImageFile with the stream and file name
 * from a ClassImageFilePamras. Only the log lines use the string Uri returns.
 */
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 班级图片上传
    /// </summary>
    public class CommandOfUploadClassImageFile : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadClassImageFile()
        {
            Uid = 122;
            WithoutToken = false;
            Type = RequestType.Post;
        }
        public override void Handle()
        {
            string uri = Uri();
            LogHelper.Write(string.Format("{0} begin", uri));

            try
            {
                var param = (ClassImageFilePamras)DeliveryParam;
                // Waiting on .Result blocks until the upload ends. Any exception, including one
                // wrapped in an AggregateException, is caught below and goes to HandleException.
                var responseContent = WebServer.Instance().UploadClassImageFile(param.Stream, param.FileName).Result;
                if (responseContent == SiteConst.DisconnectedFlag)
                {
                    // A disconnect reply leaves the model unparsed and sets only Disconnected; the
                    // end log is still written by the finally block.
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
