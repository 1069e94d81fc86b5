namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Permission request between AccountId and OtherAccountId within ClassId.
    /// </summary>
    public class NePersonPermissParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public int OtherAccountId { get; set; }
    }
}
