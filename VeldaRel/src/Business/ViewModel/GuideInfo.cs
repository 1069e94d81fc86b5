using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.Business.ViewModel
{
    /// <summary>
    /// 用户指南视频项
    /// </summary>
    public class GuideInfo
    {
        /// <summary>
        /// ImageTask is null until the caller assigns one.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public int CourseVersion { get; set; }

        public string VideoUrl { get; set; }

        public string CourseGuid { get; set; }

        public ImageTask ImageTask { get; set; }
    }
}
