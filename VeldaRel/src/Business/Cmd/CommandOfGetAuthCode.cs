/*
 * Fetches the forgot-password verification code through a token-free GET that takes no parameters.
 * The reply parses into AuthCodeModel, which becomes the command's Model.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取忘记密码验证码
    /// </summary>
    public class CommandOfGetAuthCode : Command<ClientResult<AuthCodeModel>>
    {
        public CommandOfGetAuthCode()
        {
            Uid = 8;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            return "api/Account/GetAuthCode";
        }
    }
}
