/*
 * Uploads a course's extended information through its own Handle. WebServer.UploadCourseExtInfo
 * receives the DeliveryParam string, and its reply either marks Disconnected or is parsed into an
 * UploadCourseExtInfoModel.
 */
using System;
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfUploadExtInfo : Command<ClientResult<UploadCourseExtInfoModel>>
    {
        public CommandOfUploadExtInfo()
        {
            this.Uid = (int)CmdType.UploadExtInfo;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadCourseExtendInformation";
        }

        public override void Handle()
        {
            var uri = Uri();
            LogHelper.Write(string.Format("{0} begin", uri));
            try
            {
                // DeliveryParam must be a string or null, or the cast throws and ends in
                // HandleException.
                var task = WebServer.Instance().UploadCourseExtInfo((string)this.DeliveryParam);
                // Result waits synchronously for the task, and a failure surfaces as an
                // AggregateException caught below.
                var str = task.Result;
                if (str == SiteConst.DisconnectedFlag)
                {
                    Disconnected = true;
                }
                else
                {
                    HandleResponseContent(str);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                // The end line is logged whether the upload parsed, disconnected or threw.
                LogHelper.Write(string.Format("{0} end", uri));
            }
        }
    }
}
