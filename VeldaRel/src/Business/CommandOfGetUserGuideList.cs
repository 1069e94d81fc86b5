/*
 * Fetches the user-guide list by GET from a fixed URI. Each non-blank PicUrl becomes a full
 * small-thumbnail URL built from the course thumbnail root, and the list is then stored as Model.
 * This is the only command here whose constructor sets WithoutToken to true. The reply is a plain
 * List, not a paged one, so a successful reply with a result always gives Successed.
 */
using System.Collections.Generic;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetUserGuideList : Command
    {
        public CommandOfGetUserGuideList()
        {
           this.Uid = 32;
           this.WithoutToken = true;
           Type = RequestType.Get;
        }

        public override string Uri()
        {
            string uri = "api/UserGuide/GetUserGuideList";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<List<UserGuideInfo>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    // For root R, small size string S and PicUrl P, the new PicUrl is R + S + P; a
                    // blank root leaves every PicUrl relative.
                    var baseRootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(baseRootUrl))
                    {
                        baseRootUrl += PicSize.GetSizeString(PicSize.SizeType.Small);
                        foreach (var dataInfo in result.Result)
                        {
                            if (!string.IsNullOrWhiteSpace(dataInfo.PicUrl))
                            {
                                dataInfo.PicUrl = baseRootUrl + dataInfo.PicUrl;
                            }
                        }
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
