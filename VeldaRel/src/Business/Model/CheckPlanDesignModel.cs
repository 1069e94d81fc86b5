namespace VeldaRel.Business.Model
{
    public class CheckPlanDesignModel
    {
        public string FileName { get; set; }

        /// <summary>
        /// IsUpload is reported alongside the FileName it refers to.
        /// </summary>
        public bool IsUpload { get; set; }
    }
}
