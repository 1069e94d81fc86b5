/*
 * Loads a SchoolStageGradeSubjectListModel from a fixed path with a GET that sends the token, and
 * stores it in Model through the generic HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    public class CommandOfGetCommonList : Command
    {
        #region 构造函数
        public CommandOfGetCommonList()
        {
            this.Uid = 6;
            // With the token sent, a disconnected reply is caught in Handle before this parsing
            // runs.
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;
        }
        #endregion

        public override string Uri()
        {
            return "api/Public/GetCommonList";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<SchoolStageGradeSubjectListModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
