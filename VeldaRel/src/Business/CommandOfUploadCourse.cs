/*
 * Overrides Handle to upload a course through WebServer.UploadCourse, with DeliveryParam cast to a
 * string. The reply is parsed as an UploadCourseModel result. A disconnected sentinel, a null
 * parse, a failed result or a null model each end the call with the matching flag or LoadResult,
 * and any exception goes to HandleException.
 */
using System;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
namespace VeldaRel.Business {
    public class CommandOfUploadCourse : Command {
        public CommandOfUploadCourse() {
            this.Uid = 39;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri() {
            string uri = "api/FileUpload/UploadFile";
            return uri;
        }


        public override void Handle() {
            try {

                // .Result blocks this thread until the upload task finishes. A failed task throws
                // AggregateException, which the catch passes to HandleException.
                string json = WebServer.UploadCourse((string)this.DeliveryParam).Result;
                if (json == SiteConst.DisconnectedFlag) {
                    this.Disconnected = true;
                    return;
                }

                ClientResult<UploadCourseModel> result = JsonConvert.DeserializeObject<ClientResult<UploadCourseModel>>(json);

                if (result != null) {
                    this.Model = result.Result;
                    if (result.Success) {
                        // The success flag alone is not enough: a success reply whose Result is
                        // null still counts as Failed.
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
