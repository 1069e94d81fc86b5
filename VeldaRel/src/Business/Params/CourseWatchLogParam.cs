namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Watch log request; AccountId and CourseId default to 0.
    /// </summary>
    public class CourseWatchLogParam
    {
        public int AccountId { get; set; }

        public int CourseId { get; set; }
    }
}
