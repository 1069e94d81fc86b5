namespace VeldaRel.Business.Model
{
    public class OpenClassFilterModel
    {
    }
}
