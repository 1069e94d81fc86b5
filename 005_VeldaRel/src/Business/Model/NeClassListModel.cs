namespace VeldaRel.Business.Model
{
    public class NeClassListModel
    {
    }
}
