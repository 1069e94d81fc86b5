/*
 * Creates a team for a group by reusing the class team command and changing only the query path.
 */
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNeCreateTeamByGroup : CommandOfNeCreateTeam
    {
        public CommandOfNeCreateTeamByGroup()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeClassPermissParams)UriParam;
            // NeClassPermissParams.ClassId is sent as groupId, so callers put the group id in
            // ClassId.
            return string.Format("api/NetEase/NECreateTeamByGroup?groupId={0}&accountId={1}",
                param.ClassId, param.AccountId);
        }
    }
}
