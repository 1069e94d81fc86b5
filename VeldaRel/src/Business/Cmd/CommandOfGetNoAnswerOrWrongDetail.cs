/*
 * Posts for the detail of one unanswered or wrong question. Once the base parse has not failed, it
 * turns the model's relative picture name into a full medium-size address.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetNoAnswerOrWrongDetail : Command<ClientResult<WrongQuestionDetailsModel>>
    {
        public CommandOfGetNoAnswerOrWrongDetail()
        {
            this.Uid = (int)CmdType.GetNoAnswerOrWrongDetail;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Student/GetNoAnswerOrWrongDetail";
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (WrongQuestionDetailsModel)Model;
                var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                // Both the thumbnail root and PicUrl must be non-blank for the prefix to be added.
                // Otherwise PicUrl is left as returned, and the result is still marked Successed.
                if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(model.PicUrl))
                {
                    url += PicSize.GetSizeString(PicSize.SizeType.Medium);
                    model.PicUrl = url + model.PicUrl;
                }
                LoadResult = Enum.LoadResult.Successed;
            }
        }
    }
}
