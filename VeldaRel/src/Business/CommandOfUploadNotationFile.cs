/*
 * Overrides Handle to upload through WebServer.UploadNotationFile with the string in
 * DeliveryParam. A DisconnectedFlag reply sets Disconnected; otherwise the reply is read as a
 * ClientResult of UploadCourseModel. Errors are recorded on the command directly rather than
 * through HandleException.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using System.Windows;

namespace VeldaRel.Business
{
    /// <summary>
    /// 发布课堂_批阅_上传批阅文件
    /// </summary>
    public class CommandOfUploadNotationFile : Command
    {
        public CommandOfUploadNotationFile()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadNotation";
        }
       
        public override void Handle()
        {
            try
            {
                // DeliveryParam must be a string or null; a failed cast is caught below like any
                // other error.
                var result = WebServer.UploadNotationFile((string)this.DeliveryParam).Result;
                // Returning here skips parsing and HandleRequestResult, leaving only Disconnected
                // set.
                if (result == Common.SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }

                var tmp = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.UploadCourseModel>>(result);
                HandleRequestResult(tmp);
               
            }
            catch (Exception ex)
            {
                // Errors are handled in place of HandleException: LoadResult becomes Failed,
                // ErrorMessage gets the text from ExceptionHandler.GetErrorMessage, and the
                // exception is logged through LogHelper.
                LoadResult = Common.LoadResult.Failed;
                string message = Common.ExceptionHandler.GetErrorMessage(ex);
                this.ErrorMessage = message;
                Log.LogHelper.WriteException(ex);
            }
        }
    }
}
