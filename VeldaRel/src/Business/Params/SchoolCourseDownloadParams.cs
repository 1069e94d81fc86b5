namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Download request; CourseId and TeacherId default to 0.
    /// </summary>
    public class SchoolCourseDownloadParams
    {
        public int CourseId { get; set; }

        public int TeacherId { get; set; }
    }
}
