using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 开始编辑文本图形
    /// </summary>
    public delegate void StartTextInsertEventHandle(DradarelTextShape shape, ShapePosition pos, bool isInsert, bool hadPos);
}
