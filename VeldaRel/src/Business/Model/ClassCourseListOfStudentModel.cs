using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class ClassCourseListOfStudentModel
    {
        public int AnswerCount { get; set; }

        /// <summary>
        /// CourseFileVersion is an int here, unlike the long versions on the activity models.
        /// </summary>
        public int CourseFileVersion { get; set; }

        public string Guid { get; set; }

        public int Id { get; set; }

        public bool IsNewCourse { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public int QuestionCount { get; set; }

        public string SourceFileUrl { get; set; }

        public DradarelCourseContentType Type { get; set; }
    }
}
