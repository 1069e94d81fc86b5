namespace VeldaRel.Business.Model
{
    public class ActivityDownloadInfoModel
    {
        public string FileName { get; set; }

        public string Guid { get; set; }

        /// <summary>
        /// Version is a long; an int would truncate large values.
        /// </summary>
        public long Version { get; set; }
    }
}
