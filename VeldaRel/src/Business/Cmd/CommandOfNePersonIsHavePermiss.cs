/*
 * Checks whether one account has permission toward another within a class, using a tokened GET
 * that returns a NeAccountOwnOtherModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNePersonIsHavePermiss : Command<ClientResult<NeAccountOwnOtherModel>>
    {
        public CommandOfNePersonIsHavePermiss()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (NePersonPermissParams)UriParam;
            // AccountId goes into ownAccountid and OtherAccountId into otherAccountid, so swapping
            // them reverses the question asked.
            string uri = string.Format("api/NetEase/NEPersonIsHavePermiss?ownAccountid={0}&otherAccountid={1}&classId={2}", param.AccountId, param.OtherAccountId, param.ClassId);
            return uri;
        }
    }
}
