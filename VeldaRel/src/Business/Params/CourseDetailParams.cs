namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Course detail request; CourseId and TeacherId default to 0.
    /// </summary>
    public class CourseDetailParams
    {
        public int CourseId { get; set; }

        public int TeacherId { get; set; }
    }
}
