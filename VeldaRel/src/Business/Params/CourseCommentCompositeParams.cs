namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Composite comment query; ClientType and CourseId default to 0.
    /// </summary>
    public class CourseCommentCompositeParams
    {
        public int ClientType { get; set; }

        public int CourseId { get; set; }
    }
}
