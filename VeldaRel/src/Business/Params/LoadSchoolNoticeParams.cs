namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged school notice query; every field defaults to 0.
    /// </summary>
    public class LoadSchoolNoticeParams
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TeacherId { get; set; }
    }
}
