namespace VeldaRel.Business.Model
{
    public class CourseInfoModel
    {
    }
}
