namespace VeldaRel.Business.Model
{
    public class NeNewsViewModel
    {
        public int TypeCode { get; set; }

        public string TypeName { get; set; }

        public int NoSeeCount { get; set; }
    }
}
