namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Watch log query keyed by Guid string rather than a course id.
    /// </summary>
    public class StudentVedioCourseWatchLogParam
    {
        public int ClassId { get; set; }

        public string Guid { get; set; }

        public int StudentId { get; set; }
    }
}
