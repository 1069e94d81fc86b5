using System.Windows;
using System.Windows.Media.Animation;

namespace VeldaRel.ScrollListBox.XAML
{
    /// <summary>
    /// 增加条目事件
    /// </summary>
    public delegate void AddItemEventHandle();
}
