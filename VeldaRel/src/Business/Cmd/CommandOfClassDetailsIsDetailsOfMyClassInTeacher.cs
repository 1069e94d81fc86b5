/*
 * Builds the GET for a teacher's class detail from a ClassDetailOfTeacherParam, putting ClassId
 * and TeacherId straight into the query string; the response is left to the base handler.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassDetailsIsDetailsOfMyClassInTeacher : Command<ClientResult<ClassDetailOfTeacherModel>>
	{
		public CommandOfClassDetailsIsDetailsOfMyClassInTeacher()
		{
			Uid = 11;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassDetailOfTeacherParam) UriParam;
			var u = "api/Teacher/GetClassDetail?classId=" + p.ClassId + "&teacherId=" + p.TeacherId;
			return u;
		}
	}
}
