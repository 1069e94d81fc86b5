namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Paged teacher class query; all fields default to 0.
    /// </summary>
    public class TeacherClassParams
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TeacherId { get; set; }
    }
}
