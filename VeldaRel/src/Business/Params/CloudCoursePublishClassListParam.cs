namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Publish class list query; OrderAsc is false and OrderBy is null until set.
    /// </summary>
    public class CloudCoursePublishClassListParam
    {
        public string Guid { get; set; }

        public bool OrderAsc { get; set; }

        public string OrderBy { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
