/*
 * Inherits the person-list command's result type and settings and only switches the POST to the
 * by-group list path.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadNePersonListByGroup : CommandOfLoadNePersonList
    {
        public CommandOfLoadNePersonListByGroup()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Post;
        }


        public override string Uri()
        {
            return "api/NetEase/LoadNEPersonListByGroup";

        }
    }
}
