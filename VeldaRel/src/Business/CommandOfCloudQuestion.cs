/*
 * Holds three question commands. One is a resource question lookup that reuses
 * CommandOfGetCloudQuestionList with its own Uid and route. One is an upload that overrides Handle
 * to call WebServer.UploadQuestion directly. The last adds a question by posting a converted
 * CloudQuestionParams copy. Replies are read as ClientResult of the matching model and passed to
 * HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取资源习题列表
    /// </summary>
    public class CommandOfGetResourceQuestionList : CommandOfGetCloudQuestionList
    {
        public CommandOfGetResourceQuestionList()
        {
            this.Uid = 59;
        }
        public override string Uri()
        {
            // UriParam must hold a boxed int course id; any other type makes the unboxing cast
            // throw InvalidCastException.
            return "api/Question/GetQuestionByCourse?courseId=" + (int)this.UriParam;
        }
    }

    /// <summary>
    /// 习题上传
    /// </summary>
    public class CommandOfUploadQuestion : Command
    {
        public CommandOfUploadQuestion()
        {
            this.Uid = 39;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/FileUpload/UploadCloudQuestion";
        }
        /// <summary>
        /// Replaces the base Handle, so this method never calls Uri. DeliveryParam must be the
        /// string passed to WebServer.UploadQuestion.
        /// </summary>
        public override void Handle()
        {
            try
            {
                // Blocks on the task with .Result, so a failure inside the task surfaces as an
                // AggregateException and reaches HandleException below.
                string result = WebServer.UploadQuestion((string)this.DeliveryParam).Result;
                // A reply equal to SiteConst.DisconnectedFlag sets Disconnected and returns before
                // any JSON parsing, so LoadResult is not set on that path.
                if (result == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }

                ClientResult<UploadCourseModel> model = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<UploadCourseModel>>(result);
                this.HandleRequestResult(model);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
    }

    /// <summary>
    /// 新增云习题
    /// </summary>
    public class CommandOfAddCloudQuestion : Command
    {
        public CommandOfAddCloudQuestion()
        {
            this.Uid = 63;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Cloud/AddCloudQuestion";
        }

        public override object PostParam()
        {
            CloudQuestionParams rp = (CloudQuestionParams)this.DeliveryParam;
            // Guid, FileName and Name pass through GetUrlUtf8String; the ids, answer, type and
            // RightListenListStr are copied unchanged.
            CloudQuestionParams rp2 = new CloudQuestionParams
            {
                CourseId = rp.CourseId,
                RightAnswer = rp.RightAnswer,
                QuestionType = rp.QuestionType,
                TeacherId = rp.TeacherId,
                Guid = DradarelStringConverter.GetUrlUtf8String(rp.Guid),
                FileName = DradarelStringConverter.GetUrlUtf8String(rp.FileName),
                SchoolStageId = rp.SchoolStageId,
                GradeId = rp.GradeId,
                SubjectId = rp.SubjectId,
                Name = DradarelStringConverter.GetUrlUtf8String(rp.Name),
                RightListenListStr = rp.RightListenListStr//听写习题
            };
            return rp2;
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<CloudQuestionIdAndVersionModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<CloudQuestionIdAndVersionModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
