using System;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 服务端返回的结果：{ Success, Message, Result }
    /// </summary>
    public class ClientResult<T> : ClientResult
    {
        public T Result { get; set; }

        /// <summary>
        /// 成功且Result不为空时为Successed，Model总是Result
        /// </summary>
        public override RequestResult HandleRequestResult()
        {
            // Result and the server Message are copied even when the call failed.
            var requestResult = new RequestResult { Result = Result, ErrorMessage = Message };
            if (!Success)
            {
                requestResult.LoadResult = LoadResult.Failed;
            }
            else if (Result == null)
            {
                // For a value-type T this null test is never true, so Success alone decides. For a
                // T of List<X>, the message names "List`1".
                requestResult.LoadResult = LoadResult.Failed;
                requestResult.ErrorMessage = String.Format("加载数据失败,{0}为空。", typeof(T).Name);
            }
            else
            {
                requestResult.LoadResult = LoadResult.Successed;
            }
            return requestResult;
        }
    }
}
