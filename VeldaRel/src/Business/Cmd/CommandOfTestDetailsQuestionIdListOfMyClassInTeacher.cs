/*
 * Fetches the question ids of a course by GET. UriParam must hold the course id as an int, and the
 * result is a plain list of ints.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfTestDetailsQuestionIdListOfMyClassInTeacher : Command<ClientResult<IList<int>>>
	{
		public CommandOfTestDetailsQuestionIdListOfMyClassInTeacher()
		{
			Uid = 21;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			return "api/Question/GetQuestionIdListByCourseId?courseId=" + (int)UriParam;
		}
	}
}
