namespace VeldaRel.Presentation.WebApi.ViewModels
{
    /// <summary>
    /// Pairs a file id with whether that file is the newest version.
    /// </summary>
    public class FileVersionModel
    {
        /// <summary>
        /// FileId
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// 是否最新版本
        /// </summary>
        public bool IsNewestFile { get; set; }
    }
}
