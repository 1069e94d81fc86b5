/*
 * Fetches the bound phone or email details for an account with a token-free GET, and stores the
 * AuthenPhoneEmailModel reply in Model through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取绑定的认证信息命令
    /// </summary>
    public class CommandOfGetActivePhoneOrEmail : Command
    {
        #region 构造函数
        public CommandOfGetActivePhoneOrEmail()
        {
            this.Uid = 94;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//get
        }
        #endregion

        public override string Uri()
        {
            // UriParam must be a string or null. A null value adds nothing after account=, and any
            // other type throws InvalidCastException.
            string result = "api/Account/GetActivePhoneOrEmail?account=" + (String)UriParam + "&wkpswd=YOUR_ACCESS_KEY";
            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<AuthenPhoneEmailModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
