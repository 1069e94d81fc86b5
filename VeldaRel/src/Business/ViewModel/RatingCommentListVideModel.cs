using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Business.ViewModel
{
    /// <summary>
    /// 评价列表，每加一页 PageIndex 加一
    /// </summary>
    public class RatingCommentListVideModel : BasePageList
    {
        /// <summary>
        /// Readonly collection cleared in place, so bound views keep the same instance.
        /// </summary>
        private readonly ObservableCollection<RatingCommentModel> _items = new ObservableCollection<RatingCommentModel>();

        public ObservableCollection<RatingCommentModel> Items
        {
            get { return _items; }
        }

        public void Reset()
        {
            _items.Clear();
            // Back to 0, so the next Add leaves the index at 1.
            _pageIndex = 0;
        }

        public void Add(IList<RatingCommentModel> items, bool isCommentOpen)
        {
            foreach (var item in items)
            {
                _items.Add(item);
            }
            // Advances once per call even when items is empty; a null list throws before this
            // point.
            _pageIndex++;
        }
    }
}
