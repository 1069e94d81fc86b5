using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;
using System.Windows.Controls;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 插入动画
    /// </summary>
    public delegate void InsertAnimationEventHandle();

    /// <summary>
    /// 白板页码变化
    /// </summary>
    /// <param name="pos"></param>
    public delegate void PagePositionChangeEventHandle(DradarelWhiteboardInsertPageType pos);
}
