/*
 * Reuses the student answer list request and handling, only changing Uid from 25 to 30.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfGetAnswerListCountInStudent : CommandOfCourseDetailsIsListInfoOfMyClassInStudent
	{
		public CommandOfGetAnswerListCountInStudent()
		{
			Uid = 30;
			WithoutToken = false;
			Type = RequestType.Post;
		}
	}
}
