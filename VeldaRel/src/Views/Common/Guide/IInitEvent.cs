using VeldaRel.Component.NewEdit;
using VeldaRel.Component.Photo;
using VeldaRel.Component.Waiting;
namespace VeldaRel.Views.Common.Guide
{
    /// <summary>
    /// 初始化动作结果用
    /// </summary>
    public interface IInitEvent
    {
        /// <summary>
        /// 加载过程中显示消息
        /// </summary>
        /// <param name="msg"></param>
        void SetMsg(string msg);
    }
}
