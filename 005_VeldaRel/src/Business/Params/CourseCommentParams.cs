namespace VeldaRel.Business.Params
{
    public class CourseCommentParams
    {
    }
}
