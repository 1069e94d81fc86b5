using VeldaRel.Business.Enum;

namespace VeldaRel.Business
{
    /// <summary>
    /// 命令结果
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Plain holder for a command's model, load result and error text.
        /// </summary>
        public object Model { get; set; }
        /// <summary>
        /// 加载结果
        /// </summary>
        public LoadResult Result { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
