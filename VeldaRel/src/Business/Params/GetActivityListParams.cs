namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged activity query; PageIndex and PageSize default to 0.
    /// </summary>
    public class GetActivityListParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
