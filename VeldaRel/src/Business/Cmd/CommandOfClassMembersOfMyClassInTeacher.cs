/*
 * Fetches the student list of a class by GET. UriParam must hold the class id as an int, and the
 * list comes from the base handler unchanged.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassMembersOfMyClassInTeacher : Command<ClientResult<List<StudentListModel>>>
	{
		public CommandOfClassMembersOfMyClassInTeacher()
		{
			Uid = 13;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			return "api/Teacher/GetClassStudentList?classId=" + (int)UriParam;
		}
	}
}
