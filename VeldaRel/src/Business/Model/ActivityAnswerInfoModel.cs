namespace VeldaRel.Business.Model
{
    public class ActivityAnswerInfoModel
    {
        public string Guid { get; set; }

        /// <summary>
        /// Version is a long, matching ActivityDownloadInfoModel.
        /// </summary>
        public long Version { get; set; }
    }
}
