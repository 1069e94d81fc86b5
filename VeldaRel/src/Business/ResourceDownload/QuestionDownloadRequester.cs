using VeldaRel.Views.Common.Download;

namespace VeldaRel.Business.ResourceDownload
{
    /// <summary>
    /// 下载云试题到本地题库
    /// </summary>
    public class QuestionDownloadRequester
    {
        private readonly int _id;

        /// <summary>
        /// The id is fixed at construction and reused on every Start.
        /// </summary>
        public QuestionDownloadRequester(int id)
        {
            _id = id;
        }

        public void Start()
        {
            DownloadQuestionWindow.Show(_id);
        }
    }
}
