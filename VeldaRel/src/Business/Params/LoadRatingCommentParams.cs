namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged rating comment query; ClintType keeps this spelling as the property name.
    /// </summary>
    public class LoadRatingCommentParams
    {
        public int AccountId { get; set; }

        public int ClintType { get; set; }

        public int CourseId { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TypeCode { get; set; }
    }
}
