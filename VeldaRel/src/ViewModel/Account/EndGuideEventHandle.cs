namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 完成向导。
    /// </summary>
    public delegate void EndGuideEventHandle();
}
