namespace VeldaRel.Business.Model
{
    public class ClassCourseListOfTeacherModel
    {
        public string PicUrl { get; set; }
    }
}
