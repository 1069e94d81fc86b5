/*
 * Loads a RootUrlListModel from a fixed path with a GET that needs neither a token nor parameters,
 * and records it in Model through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Business.Params;
using VeldaRel.Common;

namespace VeldaRel.Business
{
    public class CommandOfGetRootUrlList : Command
    {
        #region 构造函数  不用token 不用参数 Get请求

        public CommandOfGetRootUrlList()
        {
            this.Uid = 4;
            // Without a token, Handle skips the disconnect check, so this request does not depend
            // on a session token.
            this.WithoutToken = true;
            this.Type = RequestType.Get;
        }
        #endregion

        public override string Uri()
        {
            return "api/Public/GetRootUrlList";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<RootUrlListModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
