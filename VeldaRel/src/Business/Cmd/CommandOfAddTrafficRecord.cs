/*
 * Sends a POST to the public traffic-record endpoint with the login token. It defines no PostParam
 * of its own and expects a ClientResult carrying an Int32.
 */
using System;

using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddTrafficRecord : Command<ClientResult<Int32>>
    {
        public CommandOfAddTrafficRecord()
        {
            Uid = 75;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override String Uri()
        {
            return "api/Public/AddTrafficRecord";
        }
    }
}
