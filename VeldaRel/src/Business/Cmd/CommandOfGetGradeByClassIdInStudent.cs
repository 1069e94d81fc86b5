/*
 * Fetches the grades of a class by GET. UriParam must hold the class id as an int, and it is sent
 * under the lower-case classid query key.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfGetGradeByClassIdInStudent : Command<ClientResult<IList<GradeModel>>>
	{
		public CommandOfGetGradeByClassIdInStudent()
		{
			Uid = 24;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			return "api/Public/GetGradeByClassId?classid=" + (int) UriParam;
		}
	}
}
