namespace VeldaRel.Business.Model
{
    public class ClassCourseQuestionStatDetailModel
    {
    }
}
