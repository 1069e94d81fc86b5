namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 按关键字和日期搜索
    /// </summary>
    public delegate void SearchEventHandle(string keyword, DateFilterInfo info);
}
