namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged notice query; TypeCode defaults to 0.
    /// </summary>
    public class NeNoticeParams
    {
        public int AccountId { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TypeCode { get; set; }
    }
}
