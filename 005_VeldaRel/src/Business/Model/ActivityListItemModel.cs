namespace VeldaRel.Business.Model
{
    public class ActivityListItemModel
    {
    }
}
