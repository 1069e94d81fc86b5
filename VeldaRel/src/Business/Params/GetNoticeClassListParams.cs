namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Notice class list query; Guid is null until assigned.
    /// </summary>
    public class GetNoticeClassListParams
    {
        public string Guid { get; set; }

        public int TeacherId { get; set; }
    }
}
