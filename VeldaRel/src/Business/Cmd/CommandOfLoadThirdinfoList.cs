/*
 * Loads one page of bound third-party accounts as a PagedList of AgencyBindingInfoModel through a
 * tokened POST.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadThirdinfoList : Command<ClientResult<PagedList<AgencyBindingInfoModel>>>
    {

        public CommandOfLoadThirdinfoList()
        {
            Uid = 105;
            WithoutToken = false;
            Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Account/LoadThirdinfoList";
        }
    }
}
