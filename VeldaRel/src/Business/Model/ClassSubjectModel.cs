namespace VeldaRel.Business.Model
{
    public class ClassSubjectModel
    {
        public int CourseCount { get; set; }

        public bool IsNewCourse { get; set; }

        public int SubjectId { get; set; }

        public string SubjectName { get; set; }

        public string TeacherName { get; set; }
    }
}
