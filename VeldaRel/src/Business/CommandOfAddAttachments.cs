/*
 * Sends a POST to api/Teacher/AddAttachments. The request and response handling come from
 * CommandOfAddPlanDesignInfo; only the Uid, token flag, verb and path are set here.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business
{
    public class CommandOfAddAttachments : CommandOfAddPlanDesignInfo
    {
        public CommandOfAddAttachments()
        {
            Uid = 88;
            // The caller's token is required here, while the record-logging counterpart sets
            // WithoutToken to true.
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddAttachments";
        }
    }
}
