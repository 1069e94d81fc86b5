/*
 * Fetches a list of PlaySetModel items from a fixed path with a token-free GET, and stores the
 * list in Model through the generic HandleRequestResult.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取软件使用帮助命令
    /// </summary>
    public class CommandOfGetPlaySetList : Command
    {
        #region 构造函数
        public CommandOfGetPlaySetList()
        {
            this.Uid = 74;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//get
        }
        #endregion

        public override string Uri()
        {
            return "api/UserGuide/GetPlaySetList";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // Only a null list fails; an empty list in a successful reply is recorded as
            // AllLoaded.
            var result = JsonConvert.DeserializeObject<ClientResult<IList<PlaySetModel>>>(json);
            this.HandleRequestResult(result);
        }
    }
}
