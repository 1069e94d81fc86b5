namespace VeldaRel.Business.Model
{
    public class NeNoticeModel
    {
    }
}
