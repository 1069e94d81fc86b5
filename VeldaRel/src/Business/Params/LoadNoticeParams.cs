namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged notice query; Guid is null and the numbers default to 0.
    /// </summary>
    public class LoadNoticeParams
    {
        public int ClassId { get; set; }

        public string Guid { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }
    }
}
