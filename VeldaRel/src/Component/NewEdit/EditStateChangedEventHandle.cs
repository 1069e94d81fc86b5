using VeldaRel.Business.Enum;
namespace VeldaRel.Component.NewEdit
{
    /// <summary>
    /// 当工具栏状态更改时触发
    /// </summary>
    public delegate void EditStateChangedEventHandle(ToolbarState state);
}
