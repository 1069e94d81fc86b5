/*
 * Carries the two ids, the class type and the course content type needed to show a course's lesson
 * details for one class; the constructor sets all four once, and private setters keep them
 * read-only to other code.
 */
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Model;

namespace VeldaRel.Views.Teacher.MyClass.Class
{
    /// <summary>
    /// 显示课程4级详情课时信息
    /// </summary>
    public class ShowCourseDetailInfo
    {
        /// <param name="classType">全部课程 需要知道当前班级类型</param>
        /// <param name="courseContentType">课件课程 使用书本类型</param>
        public ShowCourseDetailInfo(int classId, int courseId
            ,ClassTypeCode classType
             , DradarelCourseContentType courseContentType)
        {
            // Values are stored as given, so zero or negative ids pass through unchecked.
            ClassId = classId;
            CourseId = courseId;
            ClassType = classType;
            CourseContentType = courseContentType;
        }
        public int ClassId { get; private set; }
        public int CourseId { get; private set; }
        public ClassTypeCode ClassType { get; private set; }
        public DradarelCourseContentType CourseContentType { get; private set; }
    }
}
