/*
 * Checks an account's permission in a class with a tokened GET that returns a NeAccountClassModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 班级权限
    /// </summary>
    public class CommandOfNeClassIsHavePermiss : Command<ClientResult<NeAccountClassModel>>
    {
        public CommandOfNeClassIsHavePermiss()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NeClassPermissParams)UriParam;
            // For example, ClassId 8 and AccountId 2 give "...?classId=8&accountId=2".
            string uri = string.Format("api/NetEase/NEClassIsHavePermiss?classId={0}&accountId={1}", param.ClassId, param.AccountId);
            return uri;
        }
    }
}
