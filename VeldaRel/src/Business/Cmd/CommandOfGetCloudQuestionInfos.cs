/*
 * Builds a GET request for one cloud question whose id comes from UriParam, then post-processes
 * the parsed QuestionDetailModel. When the load has not failed, the picture path gets the
 * thumbnail root URL prefixed, the option text is decoded into Options, and the result is marked
 * successful.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// Fetches one cloud question by id with the user's token and, unless the load failed,
    /// rewrites the model's picture path and option list in place.
    /// </summary>
    public class CommandOfGetCloudQuestionInfos : Command<ClientResult<QuestionDetailModel>>
    {
        public CommandOfGetCloudQuestionInfos(CmdType type)
        {
            this.Uid = (int)type;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must hold an int id, e.g. 42 gives api/Question/GetCloudQuestionById/42.
            return "api/Question/GetCloudQuestionById/" + (int)this.UriParam;
        }

        protected override void HandleResponseContent(string json)
        {
            // Base handling runs first because the checks below read LoadResult and Model.
            base.HandleResponseContent(json);

            if (this.LoadResult != Enum.LoadResult.Failed)
            {
                QuestionDetailModel questionDetailModel = (QuestionDetailModel)this.Model;

                string questionThumbnailRootUrl = PublicBusiness.RootUrlListModel.QuestionThumbnailRootUrl;

                // Prefixes only when both parts are non-blank, e.g. root "R/" and PicUrl "a.png"
                // give "R/a.png".
                if (!string.IsNullOrWhiteSpace(questionThumbnailRootUrl) && !string.IsNullOrWhiteSpace(questionDetailModel.PicUrl))
                {
                    questionDetailModel.PicUrl = questionThumbnailRootUrl + questionDetailModel.PicUrl;
                }

                string optionContent = questionDetailModel.OptionContent;

                questionDetailModel.Options = ContentDecoder.StringToOptionList(optionContent);

                // Any non-failed state reaching here becomes Successed.
                this.LoadResult = Business.Enum.LoadResult.Successed;
            }
        }
    }
}
