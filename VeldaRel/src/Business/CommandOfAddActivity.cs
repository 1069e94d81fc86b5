/*
 * Describes the request that adds an activity. It sends a POST to api/Activity/AddActivity whose
 * body is a re-encoded copy of the caller's ActivityInfoParams. The JSON reply is read as a
 * ClientResult of AcitivtyIdAndVersionModel and handed to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;

namespace VeldaRel.Business
{
    /// <summary>
    /// 添加活动
    /// </summary>
    public class CommandOfAddActivity : Command
    {
        public CommandOfAddActivity()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddActivity";
        }


        public override object PostParam()
        {
            // DeliveryParam must be an ActivityInfoParams; otherwise the as-cast gives null and
            // the first member read below throws NullReferenceException.
            var q = DeliveryParam as ActivityInfoParams;

            // A new object is built, so the caller's params stay unchanged. Guid, FileName and
            // Name go through GetUrlUtf8String, and the other members are copied as they are.
            var tmp = new ActivityInfoParams
            {
                Guid = DradarelStringConverter.GetUrlUtf8String(q.Guid),
                FileName = DradarelStringConverter.GetUrlUtf8String(q.FileName),
                Name = DradarelStringConverter.GetUrlUtf8String(q.Name),
                ClassId = q.ClassId,
                SubjectId = q.SubjectId,
                QuestionCount = q.QuestionCount,
                AnswerRate = q.AnswerRate,
                CorrectRate = q.CorrectRate,
                AccountId = q.AccountId,
                AnswerCount = q.AnswerCount,
                CorrectCount = q.CorrectCount,
                TypeCode = q.TypeCode
            };

            return tmp;
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.AcitivtyIdAndVersionModel>>(json);

            HandleRequestResult(result);
        }
    }
}
