namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Subject info request; ClassId and TeacherId default to 0.
    /// </summary>
    public class SubjectInfoInClassParams
    {
        public int ClassId { get; set; }

        public int TeacherId { get; set; }
    }
}
