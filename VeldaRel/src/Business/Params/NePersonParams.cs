namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged person query within a class; KeyWord is null until set.
    /// </summary>
    public class NePersonParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public string KeyWord { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
