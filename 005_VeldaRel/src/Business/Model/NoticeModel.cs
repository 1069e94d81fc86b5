namespace VeldaRel.Business.Model
{
    public class NoticeModel
    {
    }
}
