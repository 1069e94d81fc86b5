namespace VeldaRel.Business.Model
{
    public class SchoolNoticeModel
    {
    }
}
