using System;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// ClientResult.HandleRequestResult的结果
    /// </summary>
    public class RequestResult
    {
        public LoadResult LoadResult { get; set; }

        public String ErrorMessage { get; set; }

        /// <summary>
        /// This is an Object, so readers must cast it to the model they expect.
        /// </summary>
        public Object Result { get; set; }
    }
}
