/*
 * Registers a new account with a POST sent without a token. PostParam builds a fresh
 * AddRegisterParam from the one in DeliveryParam, converting each field through
 * DradarelStringConverter or FunConst. The JSON reply is parsed as ClientResult<int> and recorded
 * through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using Newtonsoft.Json;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    /// <summary>
    /// 添加注册命令
    /// </summary>
    public class CommandOfAddRegister : Command
    {
        #region 构造函数
        public CommandOfAddRegister()
        {
            this.Uid = 84;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Post;//Post
        }
        #endregion

        public override string Uri()
        {
            return "api/Account/AddRegister";
        }

        public override object PostParam()
        {
            // DeliveryParam must be an AddRegisterParam: any other type throws
            // InvalidCastException, and null makes the property reads below throw
            // NullReferenceException.
            AddRegisterParam arParam = (AddRegisterParam)this.DeliveryParam;
            // A new object is built, so the caller's parameter keeps its unconverted values.
            AddRegisterParam arNewParam = new AddRegisterParam()
             {
                 Account = DradarelStringConverter.GetUrlUtf8String(arParam.Account),
                 Password = FunConst.GetPasswordConverterString(arParam.Password),
                 Email = DradarelStringConverter.GetUrlUtf8String(arParam.Email),
                 AuthenCode = DradarelStringConverter.GetUrlUtf8String(arParam.AuthenCode),
                 Token = DradarelStringConverter.GetUrlUtf8String(arParam.Token)
             };

            return arNewParam;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // Since int is never null, a successful reply always ends as AllLoaded.
            ClientResult<int> result = JsonConvert.DeserializeObject<ClientResult<int>>(json);

            this.HandleRequestResult(result);
        }
    }
}
