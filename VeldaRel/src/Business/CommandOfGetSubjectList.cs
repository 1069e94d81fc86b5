/*
 * Loads the SubjectInfoModel list from a fixed path with a GET that sends the token, and records
 * it in Model through the generic HandleRequestResult.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Common;

namespace VeldaRel.Business
{
    public class CommandOfGetSubjectList :Command
    {
        #region 构造函数
        public CommandOfGetSubjectList()
        {
            this.Uid = 5;
            // Because the token is sent, a disconnected reply leads to the logout path in OnNotify
            // instead of a NotifyResult event.
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;
        }
        #endregion

        public override string Uri()
        {
            return "api/Subject/GetSubjectList";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<SubjectInfoModel>>>(json);
            this.HandleRequestResult(result);
        }
    }
}
