using VeldaRel.Views.Common.Download;

namespace VeldaRel.Business.ResourceDownload
{
    /// <summary>
    /// 下载学案(type 1)或教学设计(type 2)
    /// </summary>
    public class PlanDesignDownloadRequester
    {
        private readonly int _id;
        private readonly int _type;

        /// <summary>
        /// Raised once the window closes, with the new download count or -1 on cancel or failure.
        /// </summary>
        public event DownloadCompleteEventHandle DownloadComplete;

        public PlanDesignDownloadRequester(int id, int type)
        {
            _id = id;
            _type = type;
        }

        public void Start()
        {
            int count = DownloadPlanDesignWindow.Show(_id, _type);
            DownloadComplete?.Invoke(_id, _type, count);
        }
    }
}
