namespace VeldaRel.Component.Waiting
{
    /// <summary>
    /// 重新加载事件
    /// </summary>
    public delegate void TryLoadEventHandle();
}
