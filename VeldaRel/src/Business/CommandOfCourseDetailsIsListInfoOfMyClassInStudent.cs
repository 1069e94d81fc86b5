/*
 * Posts to a fixed answer-list URI and reads a paged list of AnswerListModel. Each non-blank
 * AnswerPic becomes a full URL before the page is exposed as Model. Unlike the paged class and
 * course lists, any successful reply sets Successed, and NoMoreData is never set.
 */
using System.Linq;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfCourseDetailsIsListInfoOfMyClassInStudent : Command
    {
        public CommandOfCourseDetailsIsListInfoOfMyClassInStudent()
        {
           this.Uid = 25;
           this.WithoutToken = false;
           Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/LoadAnswerList2";

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<AnswerListModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var datas = result.Result;
                    var baseRootUrl = PublicBusiness.RootUrlListModel.StudentAnswerUrl;
                    if (!string.IsNullOrWhiteSpace(baseRootUrl))
                    {
                        // The Where is lazy and runs during the foreach. Rewriting AnswerPic does
                        // not change the Items collection, so the enumeration is unaffected. The
                        // student-answer root is prepended with no size string, unlike the
                        // thumbnail roots.
                        var childList = datas.Items.Where(t=>!string.IsNullOrWhiteSpace(t.AnswerPic));
                        foreach (AnswerListModel childInfo in childList)
                        {
                            childInfo.AnswerPic = baseRootUrl + childInfo.AnswerPic;
                        }
                    }
                    this.Model = datas;   
                    this.LoadResult = Common.LoadResult.Successed;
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
