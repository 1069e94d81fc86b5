/*
 * Posts for a page of a student's wrong or unanswered questions. PostParam copies the caller's
 * WrongTitleParams into a new object and URL-converts the keyword. The paged
 * WrongQuestionListModel reply becomes Model, and LoadResult tells whether more pages may follow.
 */
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfLoadWrongAnswerListInStudent : Command
    {
        public CommandOfLoadWrongAnswerListInStudent()
        {
           this.Uid = 27;
           this.WithoutToken = false;
           Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/LoadNoAnswerList";
            return uri;
        }

        public override object PostParam()
        {
            WrongTitleParams originalParam = (WrongTitleParams)this.DeliveryParam;
            // A fresh copy leaves the caller's DeliveryParam untouched, so a second call to
            // PostParam converts the original keyword and not an already converted one. Any
            // property added to WrongTitleParams must be copied here, or it is sent with its
            // default value.
            var param = new WrongTitleParams()
            {
                StudentId = originalParam.StudentId,
                SubjectId = originalParam.SubjectId,
                PageIndex = originalParam.PageIndex,
                PageSize = originalParam.PageSize,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(originalParam.KeyWord),
                Type = originalParam.Type,
                SchoolStageId = originalParam.SchoolStageId,
                GradeId = originalParam.GradeId,
                QuestionType = originalParam.QuestionType

            };
            return param;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<WrongQuestionListModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
                    // For example, PageSize 15 and PageIndex 1 with 15 items gives Successed,
                    // while 9 items gives NoMoreData; PageIndex 0 gives Successed whatever the
                    // count.
                    if (result.Result.PageIndex < 1 || result.Result.Items.Count >= result.Result.PageSize)
                    {
                        this.LoadResult = Common.LoadResult.Successed;
                    }
                    else
                    {
                        LoadResult = Common.LoadResult.NoMoreData;
                    }
                }
                else
                {
                    this.LoadResult = Common.LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = Common.LoadResult.Failed;
            }
        }
    }
}
