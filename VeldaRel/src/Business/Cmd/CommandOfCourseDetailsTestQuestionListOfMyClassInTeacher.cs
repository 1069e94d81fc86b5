/*
 * Posts for a page of per-question statistics of a class course; the response is kept as parsed
 * and only LoadResult is refined.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseDetailsTestQuestionListOfMyClassInTeacher : Command<ClientResult<PagedList<ClassCourseQuestionStatListModel>>>
	{
		public CommandOfCourseDetailsTestQuestionListOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
            Type = RequestType.Post;
		}

		public override string Uri()
		{
            return "api/Teacher/LoadClassCourseQuestionStatList2";
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if (LoadResult != LoadResult.Failed)
			{
                var pl = (PagedList<ClassCourseQuestionStatListModel>)Model;
				// A full page, or a page index below 1, yields HasMore so a caller may ask for the
				// next page; a short page yields Successed.
				LoadResult = (pl.PageIndex < 1 || pl.Items.Count >= pl.PageSize)
						? LoadResult.HasMore
						: LoadResult.Successed;
			}
		}
	}
}
