namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Grade update request; all three ids default to 0.
    /// </summary>
    public class UpdateGradeParams
    {
        public int ClassId { get; set; }

        public int StudentId { get; set; }

        public int GradeId { get; set; }
    }
}
