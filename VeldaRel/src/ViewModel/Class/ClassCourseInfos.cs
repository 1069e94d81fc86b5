using VeldaRel.Bridger.Course;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 班级课件列表的一项
    /// </summary>
    public class ClassCourseInfos : ViewModelBase
    {
        private bool _allowWatch;

        public int Id { get; set; }

        public string Name { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// 是否允许学生观看
        /// </summary>
        public bool AllowWatch
        {
            get { return _allowWatch; }
            // Raises change notification on every assignment, including an unchanged value.
            set
            {
                _allowWatch = value;
                OnPropertyChanged(() => AllowWatch);
            }
        }
    }
}
