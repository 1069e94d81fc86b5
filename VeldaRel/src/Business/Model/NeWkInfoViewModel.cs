namespace VeldaRel.Business.Model
{
    public class NeWkInfoViewModel
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }
    }
}
