/*
 * Sends a GET to api/NetEase/NEUpdateGroupMembers for a class and account pair and reads the reply
 * as a ClientResult carrying an int.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    /// <summary>同步云信班级成员
    /// </summary>
    public class CommandOfNEUpdateGroupMembers : Command
    {
        public CommandOfNEUpdateGroupMembers()
        {
            Uid = 104;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be an NEClassPermissParams instance; null fails when ClassId is read.
            var param = (NEClassPermissParams)UriParam;
            // This uses the same classId then accountId layout as the other class-scoped NetEase
            // commands.
            string uri = string.Format("api/NetEase/NEUpdateGroupMembers?classId={0}&accountId={1}", param.ClassId,param.AccountId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload is a bare int; nothing in this command inspects its value.
            var model = JsonConvert.DeserializeObject<ClientResult<int>>(json);
            HandleRequestResult(model);
        }
    }
}
