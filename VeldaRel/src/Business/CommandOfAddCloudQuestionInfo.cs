/*
 * Posts a re-encoded copy of the caller's CloudQuestionInfoParams to
 * api/Cloud/AddCloudQuestionInfo and reads the reply as a ClientResult of
 * CloudQuestionIdAndVersionModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 添加云题库的习题信息
    /// </summary>
    public class CommandOfAddCloudQuestionInfo : Command
    {
        public CommandOfAddCloudQuestionInfo()
        {
            this.Uid = 63;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudQuestionInfo";
        }

       
        public override object PostParam()
        {
            // If DeliveryParam is not a CloudQuestionInfoParams, the as-cast yields null and the
            // next statement throws NullReferenceException.
            var q = DeliveryParam as CloudQuestionInfoParams;

            // Only Guid and Name pass through GetUrlUtf8String, and the four ids are copied
            // unchanged. Any member not listed keeps its default in the new object, and the
            // caller's object is left as it was.
            var tmp = new CloudQuestionInfoParams
            {
                Guid = DradarelStringConverter.GetUrlUtf8String(q.Guid),
                TeacherId = q.TeacherId,
                SchoolStageId = q.SchoolStageId,
                GradeId = q.GradeId,
                SubjectId = q.SubjectId,              
                Name = DradarelStringConverter.GetUrlUtf8String(q.Name),
            };

            return tmp;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CloudQuestionIdAndVersionModel>>(json);

            HandleRequestResult(result);
        }
    }
}
