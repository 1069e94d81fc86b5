using System.Collections.ObjectModel;

using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件标签列表
    /// </summary>
    public class CourseTagInfosViewModel : ViewModelBase
    {
        private readonly ObservableCollection<CourseTag> _tagItems = new ObservableCollection<CourseTag>();

        /// <summary>
        /// The same collection is kept for the object's life; only its content changes.
        /// </summary>
        public ObservableCollection<CourseTag> TagItems
        {
            get { return _tagItems; }
        }

        /// <summary>
        /// 由标签串重建标签列表
        /// </summary>
        /// <param name="tags">标签串</param>
        /// <param name="canDelete">标签是否处于删除模式</param>
        public void SetTag(string tags, bool canDelete)
        {
            // Cleared first, so a null result leaves the list empty rather than stale.
            _tagItems.Clear();
            var list = FunConst.StringToTagList(tags);
            if (list == null) return;
            foreach (var tag in list)
            {
                // Every tag gets the same delete mode.
                _tagItems.Add(new CourseTag { Tag = tag, CanDelete = canDelete });
            }
        }
    }
}
