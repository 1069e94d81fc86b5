namespace VeldaRel.Business.Model
{
    public class ClassCourseListOfStudentModel
    {
        public string PicUrl { get; set; }
    }
}
