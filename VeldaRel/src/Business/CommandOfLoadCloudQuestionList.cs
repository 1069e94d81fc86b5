/*
 * Loads one page of cloud questions with a POST to api/Cloud/LoadCloudQuestionList, sending a copy
 * of the caller's CloudQuestionListParams. The reply is read as a ClientResult of a PagedList of
 * CloudQuestionListItemModel. After HandleRequestResult runs, LoadResult is derived from the
 * page's item count and page size.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;
using System;

namespace VeldaRel.Business
{
    /// <summary>
    /// 加载云习题库列表
    /// </summary>
    public class CommandOfLoadCloudQuestionList : Command
    {
        public CommandOfLoadCloudQuestionList()
        {
            this.Uid = 97;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/LoadCloudQuestionList";
        }


        public override object PostParam()
        {
            // DeliveryParam must be a CloudQuestionListParams; otherwise q is null and the
            // initializer below throws NullReferenceException.
            var q = DeliveryParam as CloudQuestionListParams;

            // Only KeyWord passes through GetUrlUtf8String. Paging values, teacher, stage, grade
            // and subject ids and QuestionType are copied unchanged into a new object, leaving the
            // caller's params as they were.
            var tmp = new CloudQuestionListParams
            {
                 PageIndex = q.PageIndex,
                 PageSize = q.PageSize,
                 TeacherId = q.TeacherId,
                 KeyWord = DradarelStringConverter.GetUrlUtf8String(q.KeyWord),
                 SchoolStageId = q.SchoolStageId,
                 GradeId =q.GradeId,
                 SubjectId = q.SubjectId,
                 QuestionType = q.QuestionType
            };

            return tmp;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<CloudQuestionListItemModel>>>(json);
            HandleRequestResult(result);      

            if (result != null && result.Success && result.Result != null)
            {
                // The assignment comes after HandleRequestResult, so on success this is the value
                // left on the command. For example, PageIndex 3, PageSize 10 and 4 items give
                // FullLoaded, while 10 items give Success.
                this.LoadResult = result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize
                                    ? Common.LoadResult.FullLoaded
                                    : Common.LoadResult.Success;
            }   
        } 
        
      
    }
}
