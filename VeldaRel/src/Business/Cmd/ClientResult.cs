using System;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 服务端返回的结果：{ Success, Message }
    /// </summary>
    public class ClientResult
    {
        public Boolean Success { get; set; }

        public String Message { get; set; }

        /// <summary>
        /// 把结果转为Command的LoadResult,ErrorMessage,Model
        /// </summary>
        public virtual RequestResult HandleRequestResult()
        {
            // Result stays unset here, and only Success decides LoadResult.
            return new RequestResult
            {
                LoadResult = Success ? LoadResult.Successed : LoadResult.Failed,
                ErrorMessage = Message
            };
        }
    }
}
