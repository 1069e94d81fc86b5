namespace VeldaRel.Business.Model
{
    public class CloudQuestionListItemModel
    {
    }
}
