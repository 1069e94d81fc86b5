using System;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 请求的参数：WebServer.CallService按Type和WithoutToken选择请求方式
    /// </summary>
    public class CommandRequest
    {
        /// <summary>
        /// 组成Uri的参数
        /// </summary>
        public Object UriParam { get; set; }

        /// <summary>
        /// 传递的参数，Post请求默认作为请求体
        /// </summary>
        public Object DeliveryParam { get; set; }

        public RequestType Type { get; set; }

        /// <summary>
        /// 不带Token请求（登录等）
        /// </summary>
        public Boolean WithoutToken { get; set; }

        /// <summary>
        /// 调用者附带的数据
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// Retieve the specific Uri of the HttpRequestMessage this command focuses on
        /// </summary>
        /// <returns></returns>
        public virtual String Uri()
        {
            return null;
        }

        /// <summary>
        /// Post请求体
        /// </summary>
        public virtual Object PostParam()
        {
            return DeliveryParam;
        }
    }
}
