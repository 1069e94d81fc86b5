namespace VeldaRel.Business.Model
{
    public class CoursePublishInfoModel
    {
    }
}
