/*
 * Posts for a page of the student's classes and prefixes each non-blank picture path with the
 * small-size class thumbnail root. It then sets LoadResult to say whether another page may follow.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassListOfMyClassInStudent : Command<ClientResult<PagedList<ClassListModel>>>
	{
		public CommandOfClassListOfMyClassInStudent()
		{
			Uid = 22;
			WithoutToken = false;
			Type = RequestType.Post;
		}

		public override string Uri()
		{
			return "api/Student/LoadClassList";
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if (LoadResult != LoadResult.Failed)
			{
				var pl = (PagedList<ClassListModel>) Model;
				var m = PublicBusiness.RootUrlListModel.ClassThumbnailRootUrl;
				if (!string.IsNullOrWhiteSpace(m))
				{
					m += PicSize.GetSizeString(PicSize.SizeType.Small);
					foreach (var item in pl.Items)
					{
						if (!string.IsNullOrWhiteSpace(item.PicUrl))
						{
							item.PicUrl = m + item.PicUrl;
						}
					}
				}
				// HasMore when the page index is below 1 or the page came back full. For example,
				// PageSize 20 with 20 items gives HasMore, while 7 items gives Successed.
				LoadResult = (pl.PageIndex < 1 || pl.Items.Count >= pl.PageSize)
					? LoadResult.HasMore
					: LoadResult.Successed;
			}
		}
	}
}
