namespace VeldaRel.Business.Model
{
    public class NeNewsViewModel
    {
    }
}
