namespace VeldaRel.Business.Model
{
    public class SystemNoticeModel
    {
    }
}
