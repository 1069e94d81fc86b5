/*
 * Fetches the user-guide play set list without a token. On success, Model holds an IList of
 * PlaySetModel taken from the reply's Result.
 */
using System;
using System.Collections.Generic;

using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetPlaySetList : Command<ClientResult<IList<PlaySetModel>>>
    {
        public CommandOfGetPlaySetList()
        {
            Uid = 74;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var url = "api/UserGuide/GetPlaySetList";
            return url;
        }
    }
}
