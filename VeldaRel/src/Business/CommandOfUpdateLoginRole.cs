/*
 * Changes the login role of an account with a token-free GET built from an UpdateLoginRoleParam,
 * and records the payload-free ClientResult through the non-generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    public class CommandOfUpdateLoginRole : Command
    {
        public CommandOfUpdateLoginRole()
        {
            this.Uid = 81;
            this.WithoutToken = true;//不用token
            this.Type = RequestType.Get;//Get
        }

        public override string Uri()
        {
            UpdateLoginRoleParam utParam = (UpdateLoginRoleParam)this.UriParam;
            // The account is URL-converted. If Type is an enum, the D format writes its underlying
            // number, so usertype is sent as a numeric value.
            string result = string.Format("api/Account/UpdateLoginRole?account={0}&usertype={1:D}",
                DradarelStringConverter.GetUrlUtf8String(utParam.Account), utParam.Type);
            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            ClientResult result = JsonConvert.DeserializeObject<ClientResult>(json);
            this.HandleRequestResult(result);
        }     
    }
}
