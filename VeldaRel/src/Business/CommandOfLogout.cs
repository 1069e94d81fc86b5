/*
 * Ends the session by sending the token from UriParam as a query value in a GET. WithoutToken is
 * set, so Handle skips the disconnect check. The payload-free ClientResult reply goes through the
 * non-generic HandleRequestResult.
 */
using System;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 退出命令
    /// </summary>
    public class CommandOfLogout :Command
    {
        #region 构造函数

        public CommandOfLogout()
        {
            this.Uid = 3;
            this.WithoutToken = true;
            this.Type = RequestType.Get;
        }
        #endregion

        #region 命令逻辑
        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult>(json);
            // Success maps to Successed, and Model is not changed.
            this.HandleRequestResult(result);
        }

        public override string Uri()
        {
            string result = "api/Account/Logout?token=";
            // UriParam must be the token string; it is URL-converted before being appended.
            result += DradarelStringConverter.GetUrlUtf8String((String)UriParam);
            return result;
        }
        #endregion
    }
}
