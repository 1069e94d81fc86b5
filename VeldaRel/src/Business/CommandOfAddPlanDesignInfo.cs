/*
 * Posts basic plan design information to api/Teacher/AddSchoolLearnPlan and reads a ClientResult
 * of bool from the reply. The body is a copy of the caller's AddPlanDesignInfoParams with its text
 * members re-encoded.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;



namespace VeldaRel.Business
{
    /// <summary>
    /// 插入授课方案,备教方案基本信息
    /// </summary>
    public class CommandOfAddPlanDesignInfo : Command
    {
        public CommandOfAddPlanDesignInfo()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddSchoolLearnPlan";          
        }


        public override object PostParam()
        {
            // A DeliveryParam of another type leaves q null, so the initializer below throws
            // NullReferenceException.
            var q = DeliveryParam as AddPlanDesignInfoParams;

            // Guid, FileName, Name and SourceFileName pass through GetUrlUtf8String. AccountId,
            // FileSize, the stage, grade and subject ids and LearnOrTeachType are copied
            // unchanged. Members not listed keep their defaults in the new object.
            var tmp = new AddPlanDesignInfoParams
            {
                AccountId = q.AccountId,
                Guid = DradarelStringConverter.GetUrlUtf8String(q.Guid),
                FileName = DradarelStringConverter.GetUrlUtf8String(q.FileName),
                Name = DradarelStringConverter.GetUrlUtf8String(q.Name),    
                FileSize = q.FileSize,
                SourceFileName = DradarelStringConverter.GetUrlUtf8String(q.SourceFileName),
                SchoolStageId = q.SchoolStageId,
                GradeId = q.GradeId,
                SubjectId = q.SubjectId,
                LearnOrTeachType = q.LearnOrTeachType
            };
            return tmp;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<bool>>(json);

            HandleRequestResult(result);
        }
    }
}
