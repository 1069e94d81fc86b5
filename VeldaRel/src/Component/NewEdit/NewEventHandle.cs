namespace VeldaRel.Component.NewEdit
{
    /// <summary>
    /// 进入新建事件
    /// </summary>
    public delegate void NewEventHandle();
}
