namespace VeldaRel.Business.Model
{
    public class RatingCommentModel
    {
    }
}
