namespace VeldaRel.Business.Model
{
    public class ClassCourseQuestionStatListModel
    {
    }
}
