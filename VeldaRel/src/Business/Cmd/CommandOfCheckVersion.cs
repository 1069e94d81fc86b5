/*
 * Asks the server, without a token, for the software details of type 0 via GET. The reply parses
 * into SoftwareVersionModel.
 */
using System;
using VeldaRel.Business.Model;


namespace VeldaRel.Business.Cmd
{
    public class CommandOfCheckVersion : Command<ClientResult<SoftwareVersionModel>>
    {
        public CommandOfCheckVersion()
        {
            Uid = 1;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            return "api/Softwares/GetSoftwareDetail?type=0";
        }
    }
}
