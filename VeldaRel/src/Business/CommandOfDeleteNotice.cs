/*
 * Posts to api/Public/DeleteNotice with Uid 53. There is no PostParam override, so the body comes
 * from the base Command, and the reply is read as ClientResult<bool> and handed to
 * HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 删除公告
    /// </summary>
    public class CommandOfDeleteNotice : Command
    {
        public CommandOfDeleteNotice()
        {
            this.Uid = 53;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/DeleteNotice";
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<bool> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }
}
