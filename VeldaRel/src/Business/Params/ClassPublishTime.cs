using System;

namespace VeldaRel
{
    /// <summary>
    /// 发布到班级的课程及其发布时间（AddCourseToClassListParams.ClassTimeList的项）
    /// </summary>
    public class ClassPublishTime
    {
        /// <summary>
        /// Also the item type of AddCourseToSchoolClassListParams.ClassTimeList. Declared in the
        /// root VeldaRel namespace, unlike the Params classes around it.
        /// </summary>
        public int ClassId { get; set; }

        public DateTime PublishTime { get; set; }
    }
}
