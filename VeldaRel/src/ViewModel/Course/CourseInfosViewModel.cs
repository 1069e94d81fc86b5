using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件列表的一项。本地课件带 DradarelCourse；名称、标签、时间、时长、题数、发布数与缩略图会在显示后更新并通知。
    /// </summary>
    public class CourseInfosViewModel : ViewModelBase
    {
        private string _name;
        private string _tag;
        private string _publishTime;
        private int _duration;
        private int _questionCount;
        private int _publishCount;
        private ImageTask _imageTask;

        /// <summary>
        /// Id, Guid, content type, course, template type and IsTeacher raise no change notice; set
        /// them before the item is shown.
        /// </summary>
        public int Id { get; set; }

        public string Guid { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        /// <summary>
        /// The cloud and resource lists leave this null.
        /// </summary>
        public DradarelCourse DradarelCourse { get; set; }

        public CourseTemplateType TemplateType { get; set; }

        public bool IsTeacher { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; OnPropertyChanged(() => Tag); }
        }

        public string PublishTime
        {
            get { return _publishTime; }
            set { _publishTime = value; OnPropertyChanged(() => PublishTime); }
        }

        /// <summary>
        /// 时长（秒）
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; OnPropertyChanged(() => Duration); }
        }

        public int QuestionCount
        {
            get { return _questionCount; }
            set { _questionCount = value; OnPropertyChanged(() => QuestionCount); }
        }

        public int PublishCount
        {
            get { return _publishCount; }
            set { _publishCount = value; OnPropertyChanged(() => PublishCount); }
        }

        /// <summary>
        /// Notifies, so a new task can be set on an item that is already shown.
        /// </summary>
        public ImageTask ImageTask
        {
            get { return _imageTask; }
            set { _imageTask = value; OnPropertyChanged(() => ImageTask); }
        }
    }
}
