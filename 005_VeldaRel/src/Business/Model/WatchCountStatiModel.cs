namespace VeldaRel.Business.Model
{
    public class WatchCountStatiModel
    {
    }
}
