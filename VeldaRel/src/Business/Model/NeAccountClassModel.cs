namespace VeldaRel.Business.Model
{
    public class NeAccountClassModel
    {
        public bool ClassHavePermiss { get; set; }

        public int ClassId { get; set; }
    }
}
