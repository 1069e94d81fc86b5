/*
 * Posts for a page of a teacher's class courses. The POST body is rebuilt from the caller's
 * parameters with a fixed ordering. The response gets small course thumbnail URLs and a HasMore or
 * Successed result.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfLoadClassCourseListOfTeacher : Command<ClientResult<PagedList<ClassCourseListOfTeacherModel>>>
	{
		public CommandOfLoadClassCourseListOfTeacher()
		{
			Uid = 11;
			WithoutToken = false;
			Type = RequestType.Post;
		}

		public override string Uri()
		{
			return "api/Teacher/LoadClassCourseList";
		}

		public override object PostParam()
		{
			var p = (ClassCourseOfTeacherParams) DeliveryParam;
			// A new object is built rather than passing DeliveryParam through, so the caller's
			// instance is left untouched. Ordering is forced to descending by
			// SiteConst.ModifyTimeOrderBy. The order key and KeyWord go through GetUrlUtf8String,
			// and the other fields are copied as they are.
			var cmd = new ClassCourseOfTeacherParams
			          	{
			          		PageIndex = p.PageIndex,
			          		PageSize = p.PageSize,
			          		ClassId = p.ClassId,
			          		TeacherId = p.TeacherId,
			          		StartTime = p.StartTime,
			          		EndTime = p.EndTime,
			          		OrderAsc = false,
			          		OrderBy = SiteConst.ModifyTimeOrderBy.GetUrlUtf8String(),
			          		GradeId = p.GradeId,
			          		SubjectId = p.SubjectId,
			          		KeyWord = p.KeyWord.GetUrlUtf8String(),
									CourseTypes = p.CourseTypes
			          	};
			return cmd;
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if (LoadResult!=LoadResult.Failed)
			{
				var pl = (PagedList<ClassCourseListOfTeacherModel>) Model;
				var m = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
				if(!string.IsNullOrWhiteSpace(m))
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
				// HasMore for a full page or a page index under 1.
				LoadResult = (pl.PageIndex < 1 || pl.Items.Count >= pl.PageSize)
					? LoadResult.HasMore
					: LoadResult.Successed;
			}
		}
	}
}
