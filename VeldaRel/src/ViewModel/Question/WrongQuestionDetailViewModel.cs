using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 错题详情：试题、作答与批注包、所属课件
    /// </summary>
    public class WrongQuestionDetailViewModel : ViewModelBase
    {
        private string _courseName;
        private int _score;
        private ImageTask _courseImage;

        public int QuestionId { get; set; }

        public string QuestionGuid { get; set; }

        public QuestionType QuestionType { get; set; }

        public WrongQuestionType SortType { get; set; }

        public WrongTitleSourceType WrongTitleSourceType { get; set; }

        public int CourseId { get; set; }

        public string CourseGuid { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public int ActivityId { get; set; }

        public DradarelQuestion DradarelQuestion { get; set; }

        /// <summary>
        /// 学生的客观题答案
        /// </summary>
        public short AskAnswer { get; set; }

        public string AnswerFile { get; set; }

        public string AnswerFileGuid { get; set; }

        public long AnswerFileVersion { get; set; }

        public DradarelAnswerPackage AnswerPackage { get; set; }

        /// <summary>
        /// Only the course name, score and cover image notify the view. The other properties are
        /// set and read silently.
        /// </summary>
        public string CourseName
        {
            get { return _courseName; }
            set { _courseName = value; OnPropertyChanged(() => CourseName); }
        }

        public int Score
        {
            get { return _score; }
            set { _score = value; OnPropertyChanged(() => Score); }
        }

        public ImageTask CourseImage
        {
            get { return _courseImage; }
            set { _courseImage = value; OnPropertyChanged(() => CourseImage); }
        }

        /// <summary>
        /// The enum properties, such as QuestionType, SortType, WrongTitleSourceType and
        /// CourseContentType, are not touched here and keep their last values.
        /// </summary>
        public void Reset()
        {
            QuestionId = CourseId = ActivityId = 0;
            QuestionGuid = CourseGuid = AnswerFile = AnswerFileGuid = null;
            AnswerFileVersion = 0;
            AskAnswer = 0;
            DradarelQuestion = null;
            AnswerPackage = null;
            CourseName = null;
            Score = 0;
            CourseImage = null;
        }
    }
}
