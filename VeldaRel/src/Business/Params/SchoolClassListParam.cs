namespace VeldaRel.Business.Params
{
    /// <summary>
    /// School class list query; Guid is null, and the ids default to 0.
    /// </summary>
    public class SchoolClassListParam
    {
        public int GradeId { get; set; }

        public string Guid { get; set; }

        public int SchoolId { get; set; }

        public int StageId { get; set; }

        public int TeacherId { get; set; }
    }
}
