/*
 * Sends a password recovery request as a token-free GET whose query carries the account, auth code
 * and auth code token from a RetrievePasswordParam. The returned string is stored in Model through
 * the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 找回密码命令
    /// </summary>
    public class CommandOfGetBackPassword : Command
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CommandOfGetBackPassword()
        {
            this.Uid = 9;
            this.WithoutToken = true;//不用token
            this.Type = RequestType.Get;
        }
        #endregion

        public override string Uri()
        {
            // UriParam must be a RetrievePasswordParam; each of its three fields passes through
            // DradarelStringConverter before it goes into the query.
            RetrievePasswordParam gpParam = (RetrievePasswordParam)this.UriParam;

            string str = "api/Account/RetrievePassword?account=" + DradarelStringConverter.GetUrlUtf8String(gpParam.Account) + "&authCode=" +
                DradarelStringConverter.GetUrlUtf8String(gpParam.AuthCode) + "&authCodeToken=" + DradarelStringConverter.GetUrlUtf8String(gpParam.AuthCodeToken);

            return str;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A successful reply whose string Result is null is still recorded as Failed.
            var result = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            this.HandleRequestResult(result);
        }
    }
}
