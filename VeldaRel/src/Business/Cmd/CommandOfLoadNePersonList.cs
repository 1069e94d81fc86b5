/*
 * Loads one page of person entries as a PagedList of NePersonClassListModel by a tokened POST; the
 * body comes from the base command.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadNePersonList : Command<ClientResult<PagedList<NePersonClassListModel>>>
    {
        public CommandOfLoadNePersonList()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Post;
        }


        public override string Uri()
        {
            return "api/NetEase/LoadNEPersonList";

        }
    }
}
