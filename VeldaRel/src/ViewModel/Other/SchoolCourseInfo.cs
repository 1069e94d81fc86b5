using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Course;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 资源库课件列表的一项
    /// </summary>
    public class SchoolCourseInfo : CourseInfosViewModel
    {
        public ResourceType Type { get; set; }

        /// <summary>
        /// 本人上传
        /// </summary>
        public bool IsOwn { get; set; }
    }
}
