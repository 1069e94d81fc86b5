/*
 * Sends a GET to api/NetEase/GetNENews for an account id and reads the reply as a list of
 * NENewsViewModel items.
 */
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldaRel.Business
{
    /// <summary>获取消息通知列表
    /// </summary>
    public class CommandOfGetNENews : Command
    {
        public CommandOfGetNENews()
        {
            Uid = 102;
            // The request is sent without a token even though it is scoped to an account id.
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must unbox to int. For example, 15 gives
            // "api/NetEase/GetNENews?accountId=15".
            var uri = string.Format("api/NetEase/GetNENews?accountId={0}",(int)UriParam);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // Deserialization errors propagate to the caller because nothing here catches them.
            var model = JsonConvert.DeserializeObject<ClientResult<IList<NENewsViewModel>>>(json);
            HandleRequestResult(model);
        }
    }
}
