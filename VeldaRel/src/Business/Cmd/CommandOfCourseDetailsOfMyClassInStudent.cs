/*
 * Fetches one course as a student sees it, by GET with a CourseDetailsOfStudentParam. It then
 * turns the picture and attached file names into full URLs from the root list in PublicBusiness.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseDetailsOfMyClassInStudent : Command<ClientResult<ClassCourseDetailOfStudentModel>>
	{
		public CommandOfCourseDetailsOfMyClassInStudent()
		{
			Uid = 25;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (CourseDetailsOfStudentParam) UriParam;
			var u = "api/Student/GetCourseDetailByStudent?studentId=" + p.StudentId + "&courseId=" + p.CourseId;
			return u;
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if(LoadResult!=LoadResult.Failed)
			{
				var m = (ClassCourseDetailOfStudentModel) Model;
				var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
				if (!string.IsNullOrWhiteSpace(url))
				{
					// Only the root is checked, not PicUrl, so an empty PicUrl ends up as the
					// medium-size root alone.
					url += PicSize.GetSizeString(PicSize.SizeType.Medium);
					m.PicUrl = url + m.PicUrl;
				}
				// A blank FileName stays as it is; otherwise CourseExtendFileUrl goes in front of
				// it.
				if(!string.IsNullOrWhiteSpace(m.FileName)) m.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + m.FileName;
				Model = m;
				LoadResult = LoadResult.Successed;
			}
		}
	}
}
