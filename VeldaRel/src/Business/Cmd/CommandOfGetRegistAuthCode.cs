/*
 * Requests a registration verification code with a parameterless, token-free GET. The reply parses
 * into RegisterAuthCodeModel, which is stored in Model once the result handling succeeds.
 */
using System;

using VeldaRel.Business.Model;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取注册验证码
    /// </summary>
    public class CommandOfGetRegistAuthCode : Command<ClientResult<RegisterAuthCodeModel>>
    {
        public CommandOfGetRegistAuthCode()
        {
            Uid = 83;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var url = "api/Account/GetRegistAuthCode";
           
            return url;
        }
    }
}
