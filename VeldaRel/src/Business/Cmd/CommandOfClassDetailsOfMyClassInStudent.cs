/*
 * Requests a student's view of one class by GET, and UriParam must be a
 * ClassDetailsOfStudentParam. Uid 23 is the same value the class subject list command uses.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassDetailsOfMyClassInStudent  : Command<ClientResult<ClassStudentDetailModel>>
	{
		public CommandOfClassDetailsOfMyClassInStudent()
		{
			Uid = 23;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri() {
			var p = (ClassDetailsOfStudentParam)UriParam;
			var u = "api/Student/GetClassDetailByStudentId?classId=" + p.ClassId+"&studentId="+p.StudentId;
			return u;
		}
	}
}
