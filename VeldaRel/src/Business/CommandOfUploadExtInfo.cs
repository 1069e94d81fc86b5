/*
 * Overrides Handle to send DeliveryParam, cast to a string, through WebServer.UploadCourseExtInfo,
 * then parses the reply as an UploadCourseExtInfoModel result. Model is set from the result before
 * the success check, so after a failed reply it holds whatever Result came back.
 */
using VeldaRel.Business.Model;
using VeldaRel.Common;
using Newtonsoft.Json;
using System;
namespace VeldaRel.Business {
    public class CommandOfUploadExtInfo : Command {
        public CommandOfUploadExtInfo() {
            this.Uid = 40;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/FileUpload/UploadCourseExtendInformation";
            return uri;
        }

        public override void Handle() {
            try {
                string json = WebServer.UploadCourseExtInfo((string)this.DeliveryParam).Result;
                // The disconnected sentinel is compared by string value. On a match, only
                // Disconnected is set, and LoadResult is left as it was.
                if (json == SiteConst.DisconnectedFlag) {
                    this.Disconnected = true;
                    return;
                }

                ClientResult<UploadCourseExtInfoModel> result = JsonConvert.DeserializeObject<ClientResult<UploadCourseExtInfoModel>>(json);

                if (result != null) {
                    this.Model = result.Result;
                    if (result.Success) {
                        this.LoadResult = this.Model == null ? Common.LoadResult.Failed : Common.LoadResult.Successed;
                    } else {
                        this.LoadResult = Common.LoadResult.Failed;
                        this.ErrorMessage = result.Message;
                    }
                } else {
                    this.LoadResult = Common.LoadResult.Failed;

                }
            } catch (Exception ex) {
                HandleException(ex);
                return;
            }
        }
    }
}
