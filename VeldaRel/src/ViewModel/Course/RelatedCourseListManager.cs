using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 云端与资源库各一个关联课件列表，切换时各自保留列表、页码与筛选
    /// </summary>
    public class RelatedCourseListManager
    {
        /// <summary>
        /// Both lists live as long as the manager, so switching keeps items, page index, keyword
        /// and query.
        /// </summary>
        private readonly RelatedCourseListViewModel _cloudListViewModel = new RelatedCourseListViewModel(new CloudCourseQuery());

        private readonly RelatedCourseListViewModel _resourceListViewModel = new RelatedCourseListViewModel(new SchoolCourseQuery());

        public RelateCourseType Type { get; private set; }

        public void SetType(RelateCourseType type)
        {
            Type = type;
        }

        public RelatedCourseListViewModel GetCurrentModel()
        {
            // Every type except Resource uses the cloud list.
            return Type == RelateCourseType.Resource ? _resourceListViewModel : _cloudListViewModel;
        }
    }
}
