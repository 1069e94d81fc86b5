/*
 * Commands that read a course's playback information and post a student's answers. The two
 * playback commands differ only in Uri: one unboxes an int course id from UriParam, and the other
 * casts UriParam to a string guid. Both deserialize a ClientResult of CoursePlayInfoModel. The
 * answer command posts class, course, student and duration in the query and reads back a list of
 * StudentAnswersBackModel.
 */
using System.Collections.Generic;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetCoursePlayInfo : Command
    {
        public CommandOfGetCoursePlayInfo()
        {
            this.Uid = 44;
            this.WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // The unboxing cast needs UriParam to hold a boxed int exactly; a boxed long or a null
            // throws.
            string uri = "api/Public/GetCourseInfoById?courseId=" + (int)this.UriParam;
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<CoursePlayInfoModel>>(json);
            this.HandleRequestResult(result);
        }
    }


    public class CommandOfGetCoursePlayInfoByGuid : CommandOfGetCoursePlayInfo
    { 
         public CommandOfGetCoursePlayInfoByGuid()
            : base()
        {
        }
         public override string Uri()
         {
             // This class reuses the base response handling, so the guid endpoint's reply is also
             // parsed as a CoursePlayInfoModel result.
             string uri = "api/Public/GetCourseAndFileInfoByGuid?guid=" + (string)this.UriParam;
             return uri;
         }
    }


    public class CommandOfPutInSutdentAnswer : Command
    {
        public CommandOfPutInSutdentAnswer()
        {
            this.Uid = 44;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            PutInSutdentQuestionParam param = (PutInSutdentQuestionParam)this.UriParam;
            string uri = "api/Student/PutInSutdentQuestionNew?classId=" + param.ClassId + "&courseId=" + param.CourseId + "&studentId=" + param.StudentId + "&duration=" + param.Duration;
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<StudentAnswersBackModel>>>(json);
            this.HandleRequestResult(result);
        }
    }
}
