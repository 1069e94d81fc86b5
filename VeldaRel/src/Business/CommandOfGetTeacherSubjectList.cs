/*
 * Fetches the subjects of the teacher whose int id is in UriParam with a GET that sends the token.
 * It then rebuilds the list so each entry keeps its Id but takes its Name from
 * PublicBusiness.GetSubjectName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using System.Windows;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 获取教师学科列表命令
    /// </summary>
    public class CommandOfGetTeacherSubjectList : Command
    {
        #region 构造函数
        public CommandOfGetTeacherSubjectList()
        {
            this.Uid = 7;
            this.WithoutToken = false;//使用Token
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            return "api/Teacher/GetSubjectByTeacherId?teacherId=" + (int)UriParam;
        }
        #endregion

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<SubjectInfoModel>>>(json);
            if (result != null)
            {
                // Success here is reported as Successed, not the AllLoaded that the generic
                // HandleRequestResult would set, and ErrorMessage is left untouched.
                if (result.Success && result.Result != null)
                {
                    var list = result.Result;
                    // The server's own names are dropped, and the result is a new list rather than
                    // the deserialized one. An empty reply list gives an empty Model and still
                    // succeeds.
                    this.Model = list.Select(t => new SubjectInfoModel() { Id = t.Id, Name = PublicBusiness.GetSubjectName(t.Id) }).ToList();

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
