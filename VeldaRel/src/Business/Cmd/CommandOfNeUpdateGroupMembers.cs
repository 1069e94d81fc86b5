/*
 * Updates a class group's members with a tokened GET that returns an int. The class id and account
 * id come from NeClassPermissParams.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNeUpdateGroupMembers : Command<ClientResult<int>>
    {
        public CommandOfNeUpdateGroupMembers()
        {
            Uid = 104;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeClassPermissParams)UriParam;
            return string.Format("api/NetEase/NEUpdateGroupMembers?classId={0}&accountId={1}",
                param.ClassId, param.AccountId);
        }
    }
}
