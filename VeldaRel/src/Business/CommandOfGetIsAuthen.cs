/*
 * Reads authentication info for an account with a GET that sends the token. The query holds the
 * URL-converted account from UriParam, and the AccountAuthenModel reply is stored in Model through
 * the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Bridger;
using Newtonsoft.Json.Linq;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取账户认证信息命令
    /// </summary>
    public class CommandOfGetIsAuthen : Command
    {
        #region 构造函数
        public CommandOfGetIsAuthen()
        {
            this.Uid = 82;
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;//get
        }
        #endregion

        public override string Uri()
        {
            // UriParam must be a string; other types throw InvalidCastException at the cast.
            string result = "api/Account/GetAuthenInfo?account=" + DradarelStringConverter.GetUrlUtf8String((string)UriParam);
            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A successful reply without a model counts as Failed.
            var result = JsonConvert.DeserializeObject<ClientResult<AccountAuthenModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
