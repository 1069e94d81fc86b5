namespace VeldaRel.Business.Model
{
    public class ClassCourseWatchModel
    {
    }
}
