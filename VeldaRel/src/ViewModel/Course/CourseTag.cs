using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件标签；CanDelete 为删除模式
    /// </summary>
    public class CourseTag : ViewModelBase
    {
        private bool _canDelete;

        /// <summary>
        /// Tag has no change notice; only CanDelete can toggle on a shown tag.
        /// </summary>
        public string Tag { get; set; }

        public bool CanDelete
        {
            get { return _canDelete; }
            set { _canDelete = value; OnPropertyChanged(() => CanDelete); }
        }
    }
}
