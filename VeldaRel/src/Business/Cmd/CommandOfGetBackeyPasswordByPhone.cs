/*
 * Groups the account recovery and phone activation commands. Each is a token-free GET whose URI is
 * built from UriParam when Uri() is called. Most text fields pass through GetUrlUtf8String, and
 * passwords go through FunConst.GetPasswordConverterString before entering the query. A UriParam
 * of the wrong type makes the as-cast yield null, and the URI builder then throws.
 */
using System;

using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Other;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 找回密码
    /// </summary>
    public class CommandOfGetBackPassword : Command<ClientResult<String>>
    {
        public CommandOfGetBackPassword()
        {
            Uid = 9;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // Expects a RetrievePasswordParam. Account, code and code token are each URL-encoded.
            var param = UriParam as RetrievePasswordParam;
            return "api/Account/RetrievePassword?account=" + param.Account.GetUrlUtf8String() + "&authCode="
                + param.AuthCode.GetUrlUtf8String() + "&authCodeToken=" + param.AuthCodeToken.GetUrlUtf8String();
        }

    }

    /// <summary>
    /// 获取帐户激活用的手机或邮箱
    /// </summary>
    public class CommandOfGetActivePhoneOrEmail : Command<ClientResult<AuthenPhoneEmailModel>>
    {
        public CommandOfGetActivePhoneOrEmail()
        {
            Uid = 94;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be the account as a string. It is placed in the query without
            // encoding.
            var url = "api/Account/GetActivePhoneOrEmail?account=" + (String)UriParam + "&wkpswd=WKPSWD_PLACEHOLDER";
            return url;
        }
    }

    public class CommandOfActiveAccountByPhone : Command<ClientResult<String>>
    {
        public CommandOfActiveAccountByPhone()
        {
            Uid = 94;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = UriParam as ActiveAccountByPhoneParam;
            // Expects an ActiveAccountByPhoneParam. Only the account is encoded, and Phone is
            // appended as given.
            var url = "api/Account/ActiveAccountByPhone?account=" + param.Account.GetUrlUtf8String() + "&phone=" + param.Phone;
            return url;
        }
    }

    public class CommandOfActiveChangeAccountByPhone : Command<ClientResult<String>>
    {
        public CommandOfActiveChangeAccountByPhone()
        {
            Uid = 94;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = UriParam as ActiveChangeAccountByPhone;
            // The placeholders fill in order: authCode, account (encoded), phone, then the
            // converted password. AuthCode and Phone go in unencoded.
            var url = string.Format("api/Account/ActiveChangeAccountByPhone?authCode={0}&account={1}&phone={2}&password={3}", param.AuthCode, param.Account.GetUrlUtf8String(), param.Phone, FunConst.GetPasswordConverterString(param.Password));
            return url;
        }
    }

    /// <summary>
    /// 请求找回密码
    /// </summary>
    public class CommandOfRetrievePasswordByPhone : Command<ClientResult<Boolean>>
    {
        public CommandOfRetrievePasswordByPhone()
        {
            Uid = 78;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be the phone number as a string. Any other type throws
            // InvalidCastException at this cast.
            var url = "api/Account/RetrievePasswordByPhone?phone=" + ((String)UriParam).GetUrlUtf8String();

            return url;
        }
    }

    /// <summary>
    /// 更改密码
    /// </summary>
    public class CommandOfChangePasswordByPhone : Command<ClientResult<String>>
    {
        public CommandOfChangePasswordByPhone()
        {
            Uid = 78;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            var param = UriParam as ModifyPhonePasswordParam;
            var newPassword = param.NewPassword;
            // Targets the ChangePasswordByPhone2 endpoint. Phone and phone code are URL-encoded,
            // while the new password is converted rather than encoded.
            var url = "api/Account/ChangePasswordByPhone2?phone=" + param.Phone.GetUrlUtf8String() +
                      "&phoneCode=" + param.PhoneCode.GetUrlUtf8String() + "&newPassword=" + FunConst.GetPasswordConverterString(newPassword);

            return url;
        }
    }
}
