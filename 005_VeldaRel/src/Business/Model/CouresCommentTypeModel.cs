namespace VeldaRel.Business.Model
{
    public class CouresCommentTypeModel
    {
    }
}
