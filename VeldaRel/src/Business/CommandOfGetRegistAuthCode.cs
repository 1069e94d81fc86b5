/*
 * Requests a RegisterAuthCodeModel with a token-free GET to a fixed path, and stores it in Model
 * through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;

namespace VeldaRel.Business
{
    public class CommandOfGetRegistAuthCode : Command
    {
        #region 构造函数
        public CommandOfGetRegistAuthCode()
        {
            this.Uid = 83;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//get
        }

        public override string Uri()
        {
            string result = "api/Account/GetRegistAuthCode";
            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A successful reply with no model ends as Failed, with the formatted load-failure
            // message.
            var result = JsonConvert.DeserializeObject<ClientResult<RegisterAuthCodeModel>>(json);
            this.HandleRequestResult(result);
        }
        #endregion
    }
}
