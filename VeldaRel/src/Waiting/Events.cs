namespace VeldaRel.Waiting
{
    /// <summary>
    /// 尝试刷新数据
    /// </summary>
    public delegate void TryLoadEventHandle();
}
