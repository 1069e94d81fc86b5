/*
 * Teacher counterpart of the student class list: it posts for a page of classes and puts the small
 * class thumbnail root in front of non-blank picture paths. It then picks HasMore or Successed
 * from the page size.
 */
using System;
using System.Linq;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassListOfMyClassInTeacher : Command<ClientResult<PagedList<ClassListModel>>>
	{
		public CommandOfClassListOfMyClassInTeacher()
		{
			Uid = 10;
			WithoutToken = false;
			Type = RequestType.Post;
		}

		public override string Uri()
		{
			return "api/Teacher/LoadClassList";
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if (LoadResult!=LoadResult.Failed)
			{
				var m = PublicBusiness.RootUrlListModel.ClassThumbnailRootUrl;
				var pl = (PagedList<ClassListModel>) Model;
				var ls = pl.Items;
				// Items may be null here. The guard skips the URL rewrite, and the paging test
				// below treats a null list as not full.
				if (!string.IsNullOrWhiteSpace(m) && ls!=null)
				{
					m += PicSize.GetSizeString(PicSize.SizeType.Small);
					foreach (var item in ls.Where(t => !string.IsNullOrWhiteSpace(t.PicUrl)))
					{
						item.PicUrl = m + item.PicUrl;
					}
				}
                LoadResult = (pl.PageIndex < 1 || (ls != null && ls.Count >= pl.PageSize))
						? LoadResult.HasMore
						: LoadResult.Successed;
			}
		}
	}
}
