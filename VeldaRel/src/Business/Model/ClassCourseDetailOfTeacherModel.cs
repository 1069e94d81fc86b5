using System;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class ClassCourseDetailOfTeacherModel
    {
        public int AnswerCount { get; set; }

        public DateTime CreateTime { get; set; }

        public int Duration { get; set; }

        public int HeadCount { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public string PublishName { get; set; }

        public int QuestionCount { get; set; }

        public int SubjectId { get; set; }

        /// <summary>
        /// SubjectName comes with the response itself, while CommandOfGetTeacherSubjectList
        /// rebuilds names locally.
        /// </summary>
        public string SubjectName { get; set; }

        public string Tag { get; set; }

        public string TeacherName { get; set; }

        public DradarelCourseContentType Type { get; set; }

        public string VideoUrl { get; set; }

        public int WatchCount { get; set; }
    }
}
