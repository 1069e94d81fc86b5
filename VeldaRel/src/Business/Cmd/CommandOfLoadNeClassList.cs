/*
 * Loads one page of classes as a PagedList of NeClassListModel by a tokened POST; the paging body
 * comes from the base command.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadNeClassList : Command<ClientResult<PagedList<NeClassListModel>>>
    {
        public CommandOfLoadNeClassList()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Post;
        }


        public override string Uri()
        {
            return "api/NetEase/LoadNEClassList";

        }
    }
}
