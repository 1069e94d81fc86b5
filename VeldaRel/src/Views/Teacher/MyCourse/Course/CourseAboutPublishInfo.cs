/*
 * Plain data holder that pairs a DradarelCourse with its id, name, stage, grade and subject ids
 * and names, a guid, duration, tag text and a delete flag, with no behavior of its own.
 */
using VeldaRel.Bridger.Course;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    public class CourseAboutPublishInfo
    {
        public DradarelCourse Course;

        public int CourseId;

        public string CourseName;

        public int StageId;

        public string StageName;

        public int GradeId;

        public string GradeName;

        public int SubjectId;

        public string SubjectName;

        public string Guid;

        public int Duration;

        public string Tag;

        public bool CanDelete;
    }
}
