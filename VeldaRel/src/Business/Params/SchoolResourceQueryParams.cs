namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Resource query; AccountId and Type default to 0.
    /// </summary>
    public class SchoolResourceQueryParams
    {
        public int AccountId { get; set; }

        public int Type { get; set; }
    }
}
