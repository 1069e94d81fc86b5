/*
 * Posts for a page of a student's answers and prefixes each non-blank answer picture with
 * StudentAnswerUrl. It reports Successed, never HasMore, on a load that did not fail. A subclass
 * reuses this request and handling under another Uid.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;
using System.Linq;
using System.Net.Http;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseDetailsIsListInfoOfMyClassInStudent : Command<ClientResult<PagedList<AnswerListModel>>>
	{
		public CommandOfCourseDetailsIsListInfoOfMyClassInStudent()
		{
			Uid = 25;
			WithoutToken = false;
			Type = RequestType.Post;
		}

		public override string Uri()
		{
			return "api/Student/LoadAnswerList2";
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if(LoadResult!=LoadResult.Failed)
			{
				var pl = (PagedList<AnswerListModel>) Model;
				var url = PublicBusiness.RootUrlListModel.StudentAnswerUrl;
				if(!string.IsNullOrWhiteSpace(url))
				{
					// Blank AnswerPic values are left as they are, so no item ends up with the
					// bare root URL.
					foreach (var item in pl.Items.Where(t => !string.IsNullOrWhiteSpace(t.AnswerPic)))
					{
						item.AnswerPic = url + item.AnswerPic;
					}
				}
				Model = pl;
				LoadResult = LoadResult.Successed;
			}
		}
	}
}
