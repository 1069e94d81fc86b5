/*
 * Fetches the class information for a group and a user with a tokened GET that returns a
 * NeWkInfoViewModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取万课班级信息
    /// </summary>
    public class CommandOfNeGetWkInfo : Command<ClientResult<NeWkInfoViewModel>>
    {
        public CommandOfNeGetWkInfo()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeGetWkInfoParams)UriParam;
            // For example, GroupId 5 and AccId "u1" give "...?groupId=5&accId=u1".
            string uri = string.Format("api/NetEase/NEGetWkInfo?groupId={0}&accId={1}", param.GroupId, param.AccId);

            return uri;

        }
    }
}
