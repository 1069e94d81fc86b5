namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Student course detail request; both ids default to 0.
    /// </summary>
    public class CourseDetailsOfStudentParam
    {
        public int CourseId { get; set; }

        public int StudentId { get; set; }
    }
}
