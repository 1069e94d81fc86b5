/*
 * Sends a validation update for the account in UriParam with a GET that carries the token and a
 * fixed type value. The returned string is stored in Model through the generic
 * HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 验证认证信息命令
    /// </summary>
    public class CommandOfUpdateValidation : Command
    {
        #region 构造函数
        public CommandOfUpdateValidation()
        {
            this.Uid = 95;
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;//get
        }
        #endregion

        public override string Uri()
        {
            // UriParam must be a string; it is URL-converted before it goes into the query.
            return "api/Account/UpdateValidation?account=" + DradarelStringConverter.GetUrlUtf8String((string)UriParam) + "&type=1";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A null string in a successful reply counts as Failed.
            var result = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            this.HandleRequestResult(result);
        }
    }
}
