/*
 * Posts to a fixed Student endpoint for the detail of one wrong or unanswered question. Its
 * picture path becomes a full medium-thumbnail URL before it is stored as Model. A successful
 * reply with a result gives Successed; otherwise LoadResult is Failed, and the server message is
 * copied when the reply parsed.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetNoAnswerOrWrongDetail : Command
    {

        public CommandOfGetNoAnswerOrWrongDetail()
        {
            this.Uid = 28;
            this.WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            string uri = "api/Student/GetNoAnswerOrWrongDetail";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<WrongQuestionDetailsModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    WrongQuestionDetailsModel dataInfo = result.Result;
                    var baseRootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    // Both the root and PicUrl must be non-blank, so a missing picture stays blank
                    // instead of becoming a bare root. The size string is added only inside this
                    // branch.
                    if (!string.IsNullOrWhiteSpace(baseRootUrl)&&!string.IsNullOrWhiteSpace(dataInfo.PicUrl))
                    {
                        baseRootUrl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                        dataInfo.PicUrl = baseRootUrl + dataInfo.PicUrl;
                    }
                    this.Model = result.Result;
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
