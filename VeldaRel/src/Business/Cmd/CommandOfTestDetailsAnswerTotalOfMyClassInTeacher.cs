/*
 * Fetches per-answer statistics for one question of a class course by GET. UriParam must be a
 * ClassCourseQuestionStatDetailParam supplying ClassId, CourseId and QuestionId, and the list
 * comes from the base handler.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfTestDetailsAnswerTotalOfMyClassInTeacher : Command<ClientResult<IList<ClassCourseQuestionStatDetailModel>>>
	{
		public CommandOfTestDetailsAnswerTotalOfMyClassInTeacher()
		{
			Uid = 21;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseQuestionStatDetailParam) UriParam;
			var u = "api/Teacher/GetQuestionStatDetailList2?classId=" + p.ClassId + "&courseId="+p.CourseId+"&questionId="+p.QuestionId;
			return u;
		}
	}
}
