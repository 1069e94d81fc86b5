/*
 * Registers a new account by POSTing an AddRegisterParam without a login token. PostParam copies
 * the caller's DeliveryParam into a fresh object and leaves the original untouched. In the copy,
 * account, email, code and token are URL-encoded with GetUrlUtf8String, and the password goes
 * through FunConst.GetPasswordConverterString.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Other;
using VeldaRel.Common.Helper;

using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddRegister : Command<ClientResult<Int32>>
    {
        public CommandOfAddRegister()
        {
            Uid = 84;
            WithoutToken = true;
            Type = RequestType.Post;
        }

        public override String Uri()
        {
            return "api/Account/AddRegister";
        }

        public override object PostParam()
        {
            // DeliveryParam must be an AddRegisterParam. Any other type gives null here, and the
            // next statement then throws.
            var oldParams = DeliveryParam as AddRegisterParam;

            var newParams = new AddRegisterParam()
                                {
                                    Account = oldParams.Account.GetUrlUtf8String(),
                                    Password = FunConst.GetPasswordConverterString(oldParams.Password),
                                    Email = oldParams.Email.GetUrlUtf8String(),
                                    AuthenCode = oldParams.AuthenCode.GetUrlUtf8String(),
                                    Token = oldParams.Token.GetUrlUtf8String()
                                };

            return newParams;
        }
    }
}
