using System.Windows.Controls;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 页码列表，选中一页即跳转（页码从 1 显示，事件给出从 0 起的序号）。
    /// </summary>
    public partial class SwitchPagePop : PopUserControl
    {
        /// <summary>
        /// True while SetPage changes the list, so the resulting selection change raises no
        /// PageCountSwitch.
        /// </summary>
        private bool _setting;

        public SwitchPagePop()
        {
            InitializeComponent();
        }

        public event PageCountSwitchEventHandle PageCountSwitch;

        protected virtual void OnPageCountSwitch(int index)
        {
            PageCountSwitchEventHandle handle = PageCountSwitch;
            if (handle != null) handle(index);
        }

        /// <summary>
        /// 白板页数或当前页变化时调用，不引发 PageCountSwitch。
        /// </summary>
        public void SetPage(int index, int count)
        {
            _setting = true;
            // Items are the page numbers 1..count, trimmed or extended at the end. A count of 3
            // gives 1, 2, 3.
            while (PageListBox.Items.Count > count)
            {
                PageListBox.Items.RemoveAt(PageListBox.Items.Count - 1);
            }
            while (PageListBox.Items.Count < count)
            {
                PageListBox.Items.Add(PageListBox.Items.Count + 1);
            }
            // index starts at 0, so index 2 selects page 3; -1 clears the selection.
            PageListBox.SelectedIndex = index;
            _setting = false;
        }

        public void ScrollCurrentPage()
        {
            if (PageListBox.SelectedItem != null)
            {
                PageListBox.ScrollIntoView(PageListBox.SelectedItem);
            }
        }

        private void PageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives -1 and is ignored.
            if (_setting || PageListBox.SelectedIndex < 0) return;
            // The popup hides before the handler runs.
            Hide();
            OnPageCountSwitch(PageListBox.SelectedIndex);
        }
    }
}
