namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Class permission request; AccountId and ClassId default to 0.
    /// </summary>
    public class NeClassPermissParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }
    }
}
