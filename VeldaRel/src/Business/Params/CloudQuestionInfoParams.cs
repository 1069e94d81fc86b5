namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Question info parameters; Guid and Name are null until assigned.
    /// </summary>
    public class CloudQuestionInfoParams
    {
        public int GradeId { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public int SchoolStageId { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }
    }
}
