/*
 * Sets whether students of a class may watch a course, using a GET whose query holds ClassId,
 * CourseId and AllowWatch from an AllowStudentWatchParams. The result type is the non-generic
 * ClientResult.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfUpdateClassCourseIsWatch : Command<ClientResult>
	{
		public CommandOfUpdateClassCourseIsWatch()
		{
			Uid = 11;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (AllowStudentWatchParams) UriParam;
			const string format = "api/Teacher/UpdateClassCourseIsWatch?classId={0}&courseId={1}&iswatch={2}";
			var uri = string.Format(format, p.ClassId, p.CourseId, p.AllowWatch);
			return uri;
		}
	}
}
