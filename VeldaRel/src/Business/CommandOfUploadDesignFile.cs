/*
 * Overrides Handle to upload through WebServer.UploadDesignFile with the string in DeliveryParam.
 * A DisconnectedFlag reply only sets Disconnected; any other reply is read as a ClientResult of
 * UploadCourseModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 上传授课方案文件
    /// </summary>
    public class CommandOfUploadDesignFile : Command
    {
        public CommandOfUploadDesignFile()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadTeachDesign";
        }


        public override void Handle()
        {
            try
            {
                // A non-string DeliveryParam makes the cast throw, which the catch below passes to
                // HandleException.
                var result = WebServer.UploadDesignFile((string)this.DeliveryParam).Result;
                // The disconnect check must precede parsing, because the flag is compared as a raw
                // string, not as JSON.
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
                // Failures from the upload, the cast or the JSON parsing all go to
                // HandleException.
                HandleException(ex);
            }
        }
    }
}
