/*
 * Requests a list of StageFilterModel items for the teacher id in UriParam with a GET that sends
 * the token, and stores the list in Model through the generic HandleRequestResult.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using System.Windows;
using VeldaRel.Common;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取教师带班的所有带班学校信息
    /// </summary>
    public class CommandOfGetStageGradeSubjectList : Command
    {
        #region 构造函数
        public CommandOfGetStageGradeSubjectList()
        {
            this.Uid = 86;
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // The unboxing cast needs a boxed int; for UriParam 12 the path ends with
            // teacherId=12.
            return "api/Public/GetCascadeStageGradeSubjectByTeacherId?teacherId=" + (int)UriParam;
        }
        #endregion

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // An empty list still counts as AllLoaded; only a null list fails.
            var result = JsonConvert.DeserializeObject<ClientResult<IList<StageFilterModel>>>(json);
            this.HandleRequestResult(result);
        }
    }
}
