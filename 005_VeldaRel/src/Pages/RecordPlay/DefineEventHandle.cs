using VeldaRel.Bridger;
using VeldaRel.QuestionHtml;
using System.Windows.Controls;

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// 播放、缓存类型
    /// </summary>
    public enum PlayType
    {
        /// <summary>
        /// Members are numbered implicitly from 0 (Cache) to 3 (Cloud), so inserting or reordering
        /// one changes the numbers of those after it.
        /// </summary>
        Cache, //缓存
        Local, //从本地播放
        Resource, //从资源服务器播放
        Cloud//从云端播放
    }

    /// <summary>
    /// 插入动画
    /// </summary>
    public delegate void InsertAnimationEventHandle();

    /// <summary>
    /// 白板页码变化
    /// </summary>
    /// <param name="pos"></param>
    public delegate void PagePositionChangeEventHandle(DradarelWhiteboardInsertPageType pos);

    /// <summary>
    /// 画笔粗细变化
    /// </summary>
    /// <param name="size"></param>
    public delegate void PenSizeChangedEventHandle(PenSize size);
}
