/*
 * Posts for a page of a student's class courses and adds the small course thumbnail root to each
 * non-blank picture path. It then marks whether more pages may follow.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseListOfMyClassInStudent : Command<ClientResult<PagedList<ClassCourseListOfStudentModel>>>
	{
		public CommandOfCourseListOfMyClassInStudent()
		{
			Uid = 24;
			WithoutToken = false;
			Type = RequestType.Post;
		}

		public override string Uri()
		{
			return "api/Student/LoadClassCourseList";
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			// Returning early on Failed keeps the cast of Model below from running on a failed
			// load.
			if( LoadResult == LoadResult.Failed) return;
				var pl = (PagedList<ClassCourseListOfStudentModel>) Model;
				var u = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
				if (!string.IsNullOrWhiteSpace(u))
				{
					u += PicSize.GetSizeString(PicSize.SizeType.Small);
					foreach (var item in pl.Items)
					{
						if (!string.IsNullOrWhiteSpace(item.PicUrl))
						{
							item.PicUrl = u + item.PicUrl;
						}
					}
				}
				// For example, PageSize 10 with 10 items gives HasMore, and PageIndex 0 gives
				// HasMore whatever the count.
				LoadResult = (pl.PageIndex < 1 || pl.Items.Count >= pl.PageSize)
					? LoadResult.HasMore
					: LoadResult.Successed;
			
		}
	}
}
