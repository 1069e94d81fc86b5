/*
 * Two question fetch commands built on the shared base: one keeps its endpoint, and the other
 * swaps in the cloud question endpoint with the same int id.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfGetQuestionInfo : BaseCommandOfGetQuestionInfo
	{
		public CommandOfGetQuestionInfo() : base(CmdType.GetQuestionInfo)
		{
		}
	}

	public class CommandOfGetCloudQuestionInfo : BaseCommandOfGetQuestionInfo
	{
		public CommandOfGetCloudQuestionInfo() : base(CmdType.GetCloudQuestionInfo)
		{
		}

		public override string Uri()
		{
			return "api/Question/GetCloudQuestionById/" + (int) UriParam;
		}
	}
}
