using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;

namespace VeldaRel.Views.Teacher
{
    /// <summary>
    /// 查看关联内容的请求：本地课件用 Course，其它来源用扩展文件信息。
    /// </summary>
    public class RelatedInfo
    {
        public CourseSourceType SourceType { get; set; }

        public DradarelClientType ClientType { get; set; }

        /// <summary>
        /// Only meaningful for local courseware; other source types use the Ext fields below.
        /// </summary>
        public DradarelCourse Course { get; set; }

        public string ExtGuid { get; set; }

        public int ExtVersion { get; set; }

        public string ExtFile { get; set; }

        public int RelatedInfoCount { get; set; }
    }
}
