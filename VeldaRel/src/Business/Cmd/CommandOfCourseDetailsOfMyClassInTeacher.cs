/*
 * Fetches a teacher's view of one class course by GET with a ClassCourseDetailsParams. It fills
 * SubjectName from SubjectId and prefixes a non-blank picture path with the medium course
 * thumbnail root.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseDetailsOfMyClassInTeacher : Command<ClientResult<ClassCourseDetailOfTeacherModel>>
	{
		public CommandOfCourseDetailsOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams)UriParam;
			var u = "api/Teacher/GetClassCourseDetail?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if(LoadResult!=LoadResult.Failed)
			{
				var m = (ClassCourseDetailOfTeacherModel) Model;
				// Runs before the URL step, so the subject name is set even when the thumbnail
				// root is blank.
				m.SubjectName = PublicBusiness.GetSubjectName(m.SubjectId);

				var url = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
				if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(m.PicUrl))
				{
					url += PicSize.GetSizeString(PicSize.SizeType.Medium);
					m.PicUrl = url + m.PicUrl;
				}
				Model = m;
				LoadResult = LoadResult.Successed;
			}
		}
	}
}
