namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Extend info parameters; ExtendNum is 0 and the strings are null until set.
    /// </summary>
    public class CloudCourseExtendInfoParams
    {
        public string ExtendFileName { get; set; }

        public string ExtendGuid { get; set; }

        public int ExtendNum { get; set; }

        public string Guid { get; set; }
    }
}
