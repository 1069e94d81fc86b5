/*
 * Logs in with a token-free GET. The query holds the URL-converted account, the password passed
 * through FunConst.GetPasswordConverterString, a fixed softtype and the device id from
 * DeviceManager.UniqueId. The AccountModel reply is stored in Model through the generic
 * HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    public class CommandOfGoLogin : Command
    {
        #region 构造函数

        public CommandOfGoLogin()
        {
            this.Uid = 2;
            this.WithoutToken = true;//不用token
            this.Type = RequestType.Get;//Get
        }
        #endregion

        public override string Uri()
        {
            // UriParam must be a LoginParams; a null value makes the property reads throw
            // NullReferenceException.
            LoginParams param = (LoginParams)this.UriParam;
            string result = "api/Account/LoginBySoft2?account=" + DradarelStringConverter.GetUrlUtf8String(param.Account) + "&password=" +
                FunConst.GetPasswordConverterString(param.Password) + "&softtype=5&devicetoken=" + DeviceManager.UniqueId();

            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            ClientResult<AccountModel> result = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(json);
            // A successful reply without an account model is recorded as Failed.
            this.HandleRequestResult(result);
        }
    }
}
