using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件列表的公共部分：列表项、分页与删除。
    /// </summary>
    public class BaseCourseListViewModel : BasePageList
    {
        private readonly ObservableCollection<CourseInfosViewModel> _items = new ObservableCollection<CourseInfosViewModel>();

        public ObservableCollection<CourseInfosViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 删除资源，由各列表决定如何删除
        /// </summary>
        public virtual void Remove(List<CourseInfosViewModel> list)
        {
            // This base version removes items from the view only. Items not in the list are
            // skipped.
            foreach (var item in list)
            {
                _items.Remove(item);
            }
        }

        public void Reset()
        {
            _items.Clear();
            // After Reset, the next page loaded counts from zero again.
            _pageIndex = 0;
        }
    }
}
