using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 当前页受控的 Gif 列表（缩略图）。页面切换时由 ConfigGifData 换成该页的列表，
    /// 控件持有列表的引用直到 ReleaseAvControlListSink、换页或 Dispose。
    /// </summary>
    public partial class GifManageControl : UserControl
    {
        /// <summary>
        /// Owned by this control from ConfigGifData until ReleaseAvControlListSink, a page switch
        /// or Dispose disposes it with its shapes.
        /// </summary>
        private DradarelAvControlList _list;

        public GifManageControl()
        {
            InitializeComponent();
        }

        public void ConfigGifData(DradarelAvControlList list)
        {
            // The previous page's shapes and list are disposed first, so the list passed in must
            // not be the one already held.
            ReleaseAvControlListSink();
            _list = list;
            // A null list leaves the control empty.
            if (_list == null) return;
            var count = _list.Count();
            for (var i = 0; i < count; i++)
            {
                // Append skips null items, so the box can hold fewer entries than the list count.
                Append(_list.Item(i));
            }
        }

        public void ReleaseAvControlListSink()
        {
            // Every item's Tag holds a shape added by Append; the control disposes those shapes
            // along with the list.
            foreach (ListBoxItem item in GifListBox.Items)
            {
                ((DradarelAvShape)item.Tag).Dispose();
            }
            GifListBox.Items.Clear();
            if (_list != null)
            {
                _list.Dispose();
                _list = null;
            }
        }

        public void Show(bool visible)
        {
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns -1 and adds nothing for a null shape, and 0 otherwise.
        /// </summary>
        public int Append(DradarelAvShape shape)
        {
            if (shape == null) return -1;
            GifListBox.Items.Add(new ListBoxItem
            {
                Tag = shape,
                Content = new Image { Width = 100, Source = shape.AvShapeThumbnail() }
            });
            return 0;
        }

        public void Dispose()
        {
            // A second call finds no items and a null list, so it only clears an empty box.
            ReleaseAvControlListSink();
        }
    }
}
