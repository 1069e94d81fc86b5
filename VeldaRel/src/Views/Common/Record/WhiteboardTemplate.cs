using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 模板面板的选择：Type 说明怎么处理，Temp 是选中的模板（空白、新建时为 null）。
    /// </summary>
    public struct WhiteboardTemplate
    {
        public WhiteboardTemplateType Type { get; set; }

        public DradarelWhiteboardTemplate Temp { get; set; }
    }
}
