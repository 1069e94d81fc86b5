using VeldaRel.Views.Common.Download;

namespace VeldaRel.Business.ResourceDownload
{
    /// <summary>
    /// 下载云课件或校本课件到本地
    /// </summary>
    public class CourseDownloadRequester
    {
        private readonly int _id;
        private readonly bool _isSchool;
        private readonly int _accountId;

        /// <summary>
        /// accountId is only sent with a school course request.
        /// </summary>
        public CourseDownloadRequester(int id, bool isSchool, int accountId)
        {
            _id = id;
            _isSchool = isSchool;
            _accountId = accountId;
        }

        /// <summary>
        /// The window fetches the download info and runs the download task itself.
        /// </summary>
        public void Start()
        {
            DownloadCourseWindow.Show(_id, _isSchool, _accountId);
        }
    }
}
