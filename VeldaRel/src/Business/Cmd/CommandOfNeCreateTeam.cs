/*
 * Creates a team for a class with a tokened GET that returns a string. The class id and account id
 * come from the NeClassPermissParams in UriParam.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNeCreateTeam : Command<ClientResult<string>>
    {
        public CommandOfNeCreateTeam()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeClassPermissParams)UriParam;
            return string.Format("api/NetEase/NECreateTeam?classId={0}&accountId={1}", param.ClassId, param.AccountId);

        }
    }
}
