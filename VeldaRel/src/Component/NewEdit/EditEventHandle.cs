namespace VeldaRel.Component.NewEdit
{
    /// <summary>
    /// 进入编辑事件。
    /// </summary>
    public delegate void EditEventHandle();
}
