using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// 分页列表：一次只显示一页，滚轮翻页。翻到某页时发出 PageSelectionChanged，由使用者换上该页的数据。
    /// </summary>
    public class FlipListBox : ListBox
    {
        private int _pageCount;
        private int _pageIndex;

        public event PageSelectionChangedEventHandle PageSelectionChanged;

        public void Init(int pageCount, int index)
        {
            _pageCount = pageCount;
            // Raises PageSelectionChanged for the start page even if it is unchanged; index is not
            // range-checked.
            SelectPage(index);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Wheel down (negative Delta) goes to the next page, wheel up to the previous one.
            var index = _pageIndex + (e.Delta < 0 ? 1 : -1);
            // At either end, e is left unhandled, so normal wheel handling still receives it.
            if (index < 0 || index >= _pageCount) return;
            e.Handled = true;
            SelectPage(index);
        }

        private void SelectPage(int index)
        {
            _pageIndex = index;
            PageSelectionChanged?.Invoke(index);
        }
    }
}
