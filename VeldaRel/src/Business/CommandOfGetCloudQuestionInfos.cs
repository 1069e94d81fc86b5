/*
 * Fetches one cloud question by id with an authenticated GET request and turns the JSON reply into
 * a QuestionDetailModel. The response handler deserializes the wrapper, prefixes the thumbnail
 * root to the picture path, parses the option text into a list, then stores the model and a
 * success or failure result.
 */
using VeldaRel.Business.Model;
using VeldaRel.Common;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>
    /// Get cloud question infomation.
    /// </summary>
    public class CommandOfGetCloudQuestionInfos : Command
    {
        /// <summary>
        /// CommandOfGetCloudQuestionInfos
        /// </summary>
        /// <param name="type"></param>
        public CommandOfGetCloudQuestionInfos(CmdType type)
        {
            Uid = (int)type;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be set before this is called; an id of 42 gives
            // api/Question/GetCloudQuestionById/42.
            return "api/Question/GetCloudQuestionById/" + (int)UriParam;
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<QuestionDetailModel> result = JsonConvert.DeserializeObject<ClientResult<QuestionDetailModel>>(json);

            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    QuestionDetailModel model = result.Result;
                    string root = PublicBusiness.RootUrlListModel.QuestionThumbnailRootUrl;

                    // The root is prepended only when both parts are non-blank, so the picture
                    // path stays unchanged when no root is configured.
                    if (!string.IsNullOrWhiteSpace(root) &&
                        !string.IsNullOrWhiteSpace(model.PicUrl))
                    {
                        model.PicUrl = root + model.PicUrl;
                    }

                    string opts = model.OptionContent;

                    model.Options = ContentDecoder.StringToOptionList(opts);

                    this.Model = model;
                    LoadResult = LoadResult.Successed;
                }
                else
                {
                    // A reply that reports failure or has no result keeps the server's message.
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = result.Message;
                }
            }
            else
            {
                LoadResult = LoadResult.Failed;
            }
        }

    }
}
