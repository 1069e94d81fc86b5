namespace VeldaRel.Business.Model
{
    public class PlanDesignDownloadInfoModel
    {
        public string FileName { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// int here, while the other Version fields in these models are long. Copying a long
        /// version into it needs an explicit cast and can overflow.
        /// </summary>
        public int Version { get; set; }
    }
}
