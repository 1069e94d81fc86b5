namespace VeldaRel.Business.Params
{
    public class CheckAttatchmentFileParams
    {
        /// <summary>
        /// A double, unlike the int FileSize fields elsewhere. Comparing or copying between them
        /// needs a conversion.
        /// </summary>
        public double FileSize { get; set; }

        public string Md5 { get; set; }
    }
}
