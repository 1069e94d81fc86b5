namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// Declared in namespace VeldaRel.Business.Cmd, not Params; callers import that namespace.
    /// </summary>
    public class SchoolImageListParams
    {
        public int AccountId { get; set; }

        public int UserType { get; set; }
    }
}
