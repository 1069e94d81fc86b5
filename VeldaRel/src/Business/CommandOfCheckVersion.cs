/*
 * Asks the server for software details with a GET that needs no token, and stores the
 * SoftwareVersionModel reply in Model through the generic HandleRequestResult.
 */
using System;
using System.Net.Http;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>
    /// 检测版本命令
    /// </summary>
    public class CommandOfCheckVersion : Command
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public CommandOfCheckVersion()
        {
            this.Uid = 1;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//Get请求
        }
        #endregion

        public override string Uri()
        {
            // The type value is fixed in the path, so every call sends the same query.
            return "api/Softwares/GetSoftwareDetail?type=0";
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            // A successful reply that carries no model is treated as Failed.
            var result = JsonConvert.DeserializeObject<ClientResult<SoftwareVersionModel>>(json);
            this.HandleRequestResult(result);
        }
    }
}
