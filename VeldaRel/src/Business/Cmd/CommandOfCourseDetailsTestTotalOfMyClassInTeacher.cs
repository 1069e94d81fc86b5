/*
 * Fetches the overall question rate for a class course by GET, and UriParam must be a
 * ClassCourseDetailsParams. It shares Uid 12 with the other class course commands.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfCourseDetailsTestTotalOfMyClassInTeacher : Command<ClientResult<QuestionTotalRateModel>>
	{
		public CommandOfCourseDetailsTestTotalOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams) UriParam;
			var u = "api/Teacher/GetClassCourseQuestionStatRate?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}
}
