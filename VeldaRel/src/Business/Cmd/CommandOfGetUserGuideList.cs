/*
 * Fetches the user guide list by GET without a token. After the base parse, it turns each guide's
 * relative picture name into a full small-size thumbnail address.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetUserGuideList : Command<ClientResult<List<UserGuideInfo>>>
    {
        public CommandOfGetUserGuideList()
        {
            this.Uid = (int)CmdType.GetUserGuideList;
            this.WithoutToken = true;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            return @"api/UserGuide/GetUserGuideList";
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (List<UserGuideInfo>)Model;
                var baseUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                // A blank root leaves all pictures as returned. Otherwise each guide with a
                // non-blank PicUrl gets root + small size string in front, and blank ones stay
                // blank.
                if (!string.IsNullOrWhiteSpace(baseUrl))
                {
                    baseUrl += PicSize.GetSizeString(PicSize.SizeType.Small);
                    foreach (var item in model)
                    {
                        if (!string.IsNullOrWhiteSpace(item.PicUrl))
                        {
                            item.PicUrl = baseUrl + item.PicUrl;
                        }
                    }
                }
                // The result is a plain list with no page to grade, so anything not marked Failed
                // ends as Successed.
                LoadResult = Enum.LoadResult.Successed;
            }
        }
    }
}
