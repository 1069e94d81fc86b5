/*
 * Updates a group's members by reusing the class member-update command and changing only the path.
 */
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNeUpdateGroupMembersByGroup : CommandOfNeUpdateGroupMembers
    {
        public CommandOfNeUpdateGroupMembersByGroup()
        {
            Uid = 104;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeClassPermissParams)UriParam;
            // As with team creation by group, ClassId carries the group id into groupId.
            return
                string.Format(
                    " api/NetEase/NEUpdateGroupMembersByGroup?groupId={0}&accountId={1}",
                    param.ClassId, param.AccountId);
        }
    }
}
