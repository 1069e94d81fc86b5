/*
 * Sends a GET to api/NetEase/NECreateTeam for a class and account pair and reads the reply as a
 * ClientResult carrying a string.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>创建群组名称
    /// </summary>
    public class CommandOfNECreateTeam : Command
    {
        public CommandOfNECreateTeam()
        {
            Uid = 102;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be an NEClassPermissParams instance; null fails when ClassId is read.
            var param = (NEClassPermissParams) UriParam;
            // This uses the same query layout as NEClassIsHavePermiss: classId first, then
            // accountId.
            string uri = string.Format("api/NetEase/NECreateTeam?classId={0}&accountId={1}", param.ClassId, param.AccountId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload is a bare String, so there is no model object to map.
            var model = JsonConvert.DeserializeObject<ClientResult<String>>(json);
            HandleRequestResult(model);
        }
    }
}
