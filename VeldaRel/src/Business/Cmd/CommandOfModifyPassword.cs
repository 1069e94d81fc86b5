/*
 * Changes an account's password by a token-bearing GET and expects a string result. Account, old
 * password and new password come from a ModifyPasswordParam in UriParam.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfModifyPassword : Command<ClientResult<string>>
    {
        public CommandOfModifyPassword()
        {
            this.Uid = (int)CmdType.ModifyPassword;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (ModifyPasswordParam)UriParam;
            // The account goes through GetUrlUtf8String, while both passwords go through
            // FunConst.GetPasswordConverterString, as in the activation command.
            return "api/Account/ChangePassword2?account=" + DradarelStringConverter.GetUrlUtf8String(param.Account) + "&oldPassword=" + FunConst.GetPasswordConverterString(param.OldPassword) + "&newPassword=" + FunConst.GetPasswordConverterString(param.NewPassword);
        }
    }
}
