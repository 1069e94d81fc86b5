using VeldaRel.Views.Common.Download;

namespace VeldaRel.Business.ResourceDownload
{
    /// <summary>
    /// 下载附件到用户选定的路径
    /// </summary>
    public class AttatchmentDownloadRequester
    {
        private readonly string _path;
        private readonly string _md5;

        /// <summary>
        /// Path and md5 are fixed here; every Start call reuses the same pair.
        /// </summary>
        public AttatchmentDownloadRequester(string path, string md5)
        {
            _path = path;
            _md5 = md5;
        }

        /// <summary>
        /// Each call passes the stored values to DownloadAttatchmentWindow.Show again.
        /// </summary>
        public void Start()
        {
            DownloadAttatchmentWindow.Show(_path, _md5);
        }
    }
}
