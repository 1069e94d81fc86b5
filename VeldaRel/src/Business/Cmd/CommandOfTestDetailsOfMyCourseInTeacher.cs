/*
 * Question fetch for the teacher's course test view, set apart only by its CmdType.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfTestDetailsOfMyCourseInTeacher : BaseCommandOfGetQuestionInfo
	{
		public CommandOfTestDetailsOfMyCourseInTeacher() : base(CmdType.TestDetailsOfMyCourseInTeacher)
		{
		}
	}
}
