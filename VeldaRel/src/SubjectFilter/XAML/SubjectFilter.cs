using VeldaRel.SubjectFilter.ViewModel;

namespace VeldaRel.SubjectFilter.XAML
{
    /// <summary>
    /// 科目选择改变事件
    /// </summary>
    public delegate void SelectionChangedEvent(object sender);
}
