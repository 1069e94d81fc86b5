using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 当前页的动画列表（按加入顺序显示缩略图）。录课时“下一个动画”依次选中列表中的下一项。
    /// 页面切换时由 ConfigAnimateData 换成该页的列表，控件持有列表的引用直到换页或 Dispose。
    /// </summary>
    public partial class AnimationManageControl : UserControl
    {
        private DradarelAnimateShapeList _list;
        private bool _recording;

        public AnimationManageControl()
        {
            InitializeComponent();
        }

        public void ConfigAnimateData(DradarelAnimateShapeList list)
        {
            // The control owns whatever list it is given. The old list and the shape in every item
            // are disposed before the new list is taken.
            ReleaseList();
            _list = list;
            if (_list == null) return;
            var count = _list.Count();
            for (var i = 0; i < count; i++)
            {
                Append(_list.Item(i));
            }
        }

        public void Show(bool visible)
        {
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetRecording(bool recording)
        {
            _recording = recording;
            // Selection is cleared on every change, so the first PreviewNext after recording
            // starts selects item 0.
            AnimationListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// 0 表示已选中下一个动画；不在录课或已是最后一个时为 -1。
        /// </summary>
        public int PreviewNext()
        {
            // With nothing selected in an empty list, 0 >= 0 holds and -1 is returned.
            if (!_recording || AnimationListBox.SelectedIndex + 1 >= AnimationListBox.Items.Count)
            {
                return -1;
            }
            AnimationListBox.SelectedIndex++;
            AnimationListBox.ScrollIntoView(AnimationListBox.SelectedItem);
            return 0;
        }

        public int Append(DradarelAnimateShape shape)
        {
            // A null shape adds no item, so the item count can fall behind the list count.
            if (shape == null) return -1;
            AnimationListBox.Items.Add(new ListBoxItem
            {
                Tag = shape,
                Content = new Image { Width = 100, Source = shape.AvShapeThumbnail() }
            });
            return 0;
        }

        /// <summary>
        /// 刚插入的图形由白板放在本页动画列表的最后。
        /// </summary>
        public int AppendByLastInsert()
        {
            if (_list == null || _list.Count() == 0) return -1;
            // Count - 1 is the last entry; an empty list returns -1 before it is read.
            return Append(_list.Item(_list.Count() - 1));
        }

        /// <summary>
        /// 按 id 加入的图形由白板并入本页的动画列表，这里按列表重新显示。
        /// </summary>
        public int AppendById(int shapeId)
        {
            if (_list == null) return -1;
            var list = _list;
            // _list is cleared first so that ReleaseList does not dispose the list being reloaded.
            // The shapes held by the old items are still disposed, and the list is then read
            // again.
            _list = null;
            ConfigAnimateData(list);
            return 0;
        }

        public void Dispose()
        {
            ReleaseList();
        }

        private void ReleaseList()
        {
            // Each Tag holds a shape put there by Append, and that shape is disposed along with
            // its item.
            foreach (ListBoxItem item in AnimationListBox.Items)
            {
                ((DradarelAnimateShape)item.Tag).Dispose();
            }
            AnimationListBox.Items.Clear();
            if (_list != null)
            {
                _list.Dispose();
                _list = null;
            }
        }
    }
}
