namespace VeldaRel.Business.Params
{
    public class ClassSubjectCourseParams
    {
        public int ClassId { get; set; }

        public int StudentId { get; set; }

        public int StudyStatus { get; set; }

        public int SubjectId { get; set; }
    }
}
