/*
 * Fetches news items for an account as a list of NeNewsViewModel with a GET that sends no token;
 * UriParam must be a boxed int.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetNeNews : Command<ClientResult<System.Collections.Generic.IList<NeNewsViewModel>>>
    {
        public CommandOfGetNeNews()
        {
            Uid = 102;
            WithoutToken = true;
            Type = RequestType.Get;
        }


        public override string Uri()
        {
            return string.Format("api/NetEase/GetNENews?accountId={0}", (int)UriParam);

        }
    }
}
