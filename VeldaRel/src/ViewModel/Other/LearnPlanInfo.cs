using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 资源库学案列表的一项；下载次数下载后更新
    /// </summary>
    public class LearnPlanInfo : ViewModelBase
    {
        private int _downloadCount;

        public int Id { get; set; }

        public string Name { get; set; }

        public string TeacherName { get; set; }

        public bool IsOwn { get; set; }

        /// <summary>
        /// Kept as text exactly as received; it is not parsed.
        /// </summary>
        public string PublishTime { get; set; }

        /// <summary>
        /// Notifies so the count can be updated in place after a download.
        /// </summary>
        public int DownloadCount
        {
            get { return _downloadCount; }
            set { _downloadCount = value; OnPropertyChanged(() => DownloadCount); }
        }
    }
}
