namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 通知查询
    /// </summary>
    public delegate void NotifyQueryEventHandle();
}
