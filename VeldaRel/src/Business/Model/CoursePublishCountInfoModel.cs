namespace VeldaRel.Business.Model
{
    public class CoursePublishCountInfoModel
    {
    }
}
