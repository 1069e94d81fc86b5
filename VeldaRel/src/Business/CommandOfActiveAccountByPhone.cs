/*
 * Four request commands for phone-based account work: activating an account, changing the account
 * bound to a phone, asking for password retrieval, and setting a new password with a phone code.
 * Each constructor sets Uid, sets WithoutToken to true and chooses a GET request. Uri() then casts
 * UriParam to the type that command expects and builds the query string. HandleResponseContent
 * deserializes the reply into a ClientResult and hands it to the shared HandleRequestResult. The
 * caller must put the matching parameter object into UriParam before Uri() runs.
 */
using System;
using Newtonsoft.Json;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using System.Web;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 账户激活 By手机
    /// </summary>
    public class CommandOfActiveAccountByPhone : Command
    {
        public CommandOfActiveAccountByPhone()
        {
            Uid = 94;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // This is a direct cast, so a UriParam of any other type throws here instead of
            // producing a partial URL.
            var param = (VeldaRel.Business.Params.ActiveAccountByPhoneParam)UriParam;
            // Account passes through GetUrlUtf8String before concatenation, while Phone is
            // appended as its string value.
            var result = "api/Account/ActiveAccountByPhone?"
               + "account=" + DradarelStringConverter.GetUrlUtf8String(param.Account)
               + "&phone=" + param.Phone;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 账户绑定变更 By手机
    /// </summary>
    public class CommandOfActiveChangeAccountByPhone : Command
    {
        public CommandOfActiveChangeAccountByPhone()
        {
            Uid = 94;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ActiveChangeAccountByPhone)UriParam;
            // string.Format places the four values in order. Account is URL-encoded, Password
            // first passes through FunConst.GetPasswordConverterString, and AuthCode and Phone go
            // in as their string forms.
            var result = string.Format("api/Account/ActiveChangeAccountByPhone?authCode={0}&account={1}&phone={2}&password={3}", param.AuthCode, DradarelStringConverter.GetUrlUtf8String(param.Account), param.Phone, FunConst.GetPasswordConverterString(param.Password));
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 找回密码 By手机
    /// </summary>
    public class CommandOfRetrievePasswordByPhone : Command
    {
        public CommandOfRetrievePasswordByPhone()
        {
            Uid = 78;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // Here UriParam is the phone number itself, held as a string rather than a parameter
            // object, and it is URL-encoded before concatenation.
            var result = "api/Account/RetrievePasswordByPhone?"                
                + "phone=" + DradarelStringConverter.GetUrlUtf8String((string)UriParam);
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // Unlike the other three commands, the reply's Result is read as a bool rather than a
            // string.
            var result = JsonConvert.DeserializeObject<ClientResult<bool>>(json);
            HandleRequestResult(result);
        }
    }

    /// <summary>
    /// 修改密码 By手机
    /// </summary>
    public class CommandOfChangePasswordByPhone : Command
    {
        public CommandOfChangePasswordByPhone()
        {
            Uid = 78;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ModifyPhonePasswordParam)UriParam;
            // Phone and PhoneCode are both URL-encoded, and the new password goes through the same
            // FunConst converter used by the binding-change command.
            var result = "api/Account/ChangePasswordByPhone2?"
                + "phone=" + DradarelStringConverter.GetUrlUtf8String(param.Phone)
                + "&phoneCode=" + DradarelStringConverter.GetUrlUtf8String(param.PhoneCode)
                + "&newPassword=" + FunConst.GetPasswordConverterString(param.NewPassword);
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<string>>(json);
            HandleRequestResult(result);
        }
    }
}
