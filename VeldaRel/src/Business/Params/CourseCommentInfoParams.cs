namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Comment info query; all four ids default to 0 until set.
    /// </summary>
    public class CourseCommentInfoParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int TypeCode { get; set; }
    }
}
