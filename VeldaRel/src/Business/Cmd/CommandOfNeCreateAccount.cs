/*
 * Creates a messaging account for the user with a tokened GET that returns a NetEaseModel.
 * UriParam must be a boxed int account id.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfNeCreateAccount : Command<ClientResult<NetEaseModel>>
    {
        public CommandOfNeCreateAccount()
        {
            Uid = 100;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            return string.Format("api/NetEase/NECreateAccount?accountId={0}", (int)UriParam);

        }
    }
}
