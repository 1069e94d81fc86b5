using VeldaRel.Bridger.Course;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 学科课程列表的一项；看过后 IsNewCourse 变为 false，答题后 AnswerCount 更新。
    /// </summary>
    public class SubjectCoursesInfos : ViewModelBase
    {
        private bool _isNewCourse;
        private int _answerCount;

        public int Id { get; set; }

        public string Name { get; set; }

        public string Guid { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public int CourseFileVersion { get; set; }

        public string SourceFileUrl { get; set; }

        public int QuestionCount { get; set; }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// Only AnswerCount and IsNewCourse raise change notifications. The other properties are
        /// plain, so changing them after the list is bound will not refresh the view.
        /// </summary>
        public int AnswerCount
        {
            get { return _answerCount; }
            set { _answerCount = value; OnPropertyChanged(() => AnswerCount); }
        }

        public bool IsNewCourse
        {
            get { return _isNewCourse; }
            set { _isNewCourse = value; OnPropertyChanged(() => IsNewCourse); }
        }
    }
}
