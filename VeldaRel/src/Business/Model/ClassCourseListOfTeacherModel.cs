using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class ClassCourseListOfTeacherModel
    {
        public int Id { get; set; }

        /// <summary>
        /// 学生是否可观看
        /// </summary>
        public bool IsWatch { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        /// <summary>
        /// The content kind, shared with the student list model.
        /// </summary>
        public DradarelCourseContentType Type { get; set; }
    }
}
