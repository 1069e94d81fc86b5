/*
 * Changes a password with a GET to ChangePassword2. The account is converted by GetUrlUtf8String
 * and both passwords by FunConst.GetPasswordConverterString. The reply is handled here rather than
 * by HandleRequestResult: only Success decides the outcome, and Model is never set.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 修改密码
    /// </summary>
    public class CommandOfModifyPassword : Command
    {
        public CommandOfModifyPassword()
        {
            this.Uid = 49;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            ModifyPasswordParam temp = (ModifyPasswordParam)this.UriParam;
            return "api/Account/ChangePassword2?account=" + DradarelStringConverter.GetUrlUtf8String(temp.Account) + "&oldPassword=" + FunConst.GetPasswordConverterString(temp.OldPassword) + "&newPassword=" + FunConst.GetPasswordConverterString(temp.NewPassword);
        }
        protected override void HandleResponseContent(string json)
        {
            ClientResult<string> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<string>>(json);
            if (result != null)
            {
                // Result is ignored, so a successful reply with a null or empty string still gives
                // Successed. On failure, the server's Message becomes ErrorMessage.
                if (result.Success)
                {
                    this.LoadResult = LoadResult.Successed;
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }
    }
}
