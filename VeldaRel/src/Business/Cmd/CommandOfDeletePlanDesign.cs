/*
 * Declares a token-bearing POST that deletes a learn plan, with a bool result. It sets the
 * DeleteCourse uid, the same value the class course delete command uses.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfDeletePlanDesign : Command<ClientResult<bool>>
    {
        public CommandOfDeletePlanDesign()
        {
            this.Uid = (int)CmdType.DeleteCourse;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/DeleteLearnPlan";
        }
    }
}
