using VeldaRel.Bridger.Course;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Total
{
    /// <summary>
    /// 教师查看的班级课件详情
    /// </summary>
    public class CourseDetailInTeacherViewModel : ViewModelBase
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public DradarelCourseContentType CourseContentType { get; set; }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// 是否开启评价
        /// </summary>
        public bool IsOpenComment { get; set; }

        /// <summary>
        /// 评价平均分
        /// </summary>
        public double AvgScore { get; set; }

        /// <summary>
        /// Only the name and content type come from the model. IsOpenComment and AvgScore have to
        /// be set separately.
        /// </summary>
        public void SetClassCourseDetailOfTeacherModel(ClassCourseDetailOfTeacherModel model)
        {
            Name = model.Name;
            CourseContentType = model.Type;
        }

        public void Reset()
        {
            Name = string.Empty;
            // ClassType is not cleared here.
            CourseContentType = default(DradarelCourseContentType);
            IsOpenComment = false;
            AvgScore = 0;
        }
    }
}
