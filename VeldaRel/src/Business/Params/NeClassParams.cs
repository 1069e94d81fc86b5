namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged class query; KeyWord is null until set.
    /// </summary>
    public class NeClassParams
    {
        public int AccountId { get; set; }

        public string KeyWord { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
