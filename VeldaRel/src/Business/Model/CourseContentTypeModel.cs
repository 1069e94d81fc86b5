using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class CourseContentTypeModel
    {
        public string Name { get; set; }

        public DradarelCourseContentType Type { get; set; }
    }
}
