namespace VeldaRel.Business.Model
{
    public class NeAccountOwnOtherModel
    {
        public bool ClassHavePermiss { get; set; }

        public int ClassId { get; set; }

        public int OtherAccountId { get; set; }

        public bool PersonHavePermiss { get; set; }
    }
}
