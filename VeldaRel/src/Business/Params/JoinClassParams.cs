namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Join request. StuOrTeaSubIds is a single string, not a list.
    /// </summary>
    public class JoinClassParams
    {
        public int ApplyerId { get; set; }

        public int ClassId { get; set; }

        public string StuOrTeaSubIds { get; set; }

        public int UserType { get; set; }
    }
}
