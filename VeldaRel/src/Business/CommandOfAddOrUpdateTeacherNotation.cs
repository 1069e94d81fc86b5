/*
 * Builds the request that inserts or updates a notation score. It is a POST to
 * api/Teacher/AddOrUpdateTeacherNotationScore whose body is a copy of the caller's NotationParams.
 * The reply is read as a ClientResult of NotationScoreBackModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 插入或更新评分信息
    /// </summary>
    public class CommandOfAddOrUpdateTeacherNotation : Command
    {
        public CommandOfAddOrUpdateTeacherNotation()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddOrUpdateTeacherNotationScore";
        }


        public override object PostParam()
        {
            // DeliveryParam has to be a NotationParams; any other type makes q null, and the copy
            // below throws NullReferenceException.
            var q = DeliveryParam as NotationParams;

            // Of the nine copied members, only NotationUrl and NotationGuid go through
            // GetUrlUtf8String. NotationType, the ids and Score are copied unchanged into a new
            // object, so the caller's instance is not modified.
            var tmp = new NotationParams
            {
                NotationType = q.NotationType,
                ClassId = q.ClassId,
                CourseId = q.CourseId,
                QuestionId = q.QuestionId,
                StudentId = q.StudentId,
                TeacherId = q.TeacherId,
                Score = q.Score,
                NotationUrl = DradarelStringConverter.GetUrlUtf8String(q.NotationUrl),
                NotationGuid = DradarelStringConverter.GetUrlUtf8String(q.NotationGuid)
            };

            return tmp;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.NotationScoreBackModel>>(json);

            HandleRequestResult(result);
        }
    }
}
