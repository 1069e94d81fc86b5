/*
 * Posts a traffic record using the session token, then parses the reply as ClientResult<int> and
 * records it through the generic HandleRequestResult.
 */
using System;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 添加流量记录
    /// </summary>
    public class CommandOfAddTrafficRecord : Command
    {
        #region 构造函数
        public CommandOfAddTrafficRecord()
        {
            this.Uid = 75;
            // Because the token is sent, a disconnected reply is caught in Handle and leads to the
            // logout path in OnNotify.
            this.WithoutToken = false;//使用token
            this.Type = RequestType.Post;
        }
        #endregion

        public override string Uri()
        {
            return "api/Public/AddTrafficRecord";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            ClientResult<int> result = JsonConvert.DeserializeObject<ClientResult<int>>(json);
            this.HandleRequestResult(result);
        }
    }
}
