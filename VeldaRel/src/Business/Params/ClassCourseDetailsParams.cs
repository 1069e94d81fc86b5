namespace VeldaRel.Business.Params
{
    public class ClassCourseDetailsParams
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }
    }
}
