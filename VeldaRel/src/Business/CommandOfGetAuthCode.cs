/*
 * Requests an authentication code with a token-free GET to a fixed path, and stores the
 * AuthCodeModel from the reply in Model through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetAuthCode : Command
    {
        #region 构造函数
        public CommandOfGetAuthCode()
        {
            this.Uid = 8;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//get
        }
        #endregion

        public override string Uri()
        {
            return "api/Account/GetAuthCode";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A successful reply with a missing model sets LoadResult to Failed.
            var result = JsonConvert.DeserializeObject<ClientResult<AuthCodeModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
