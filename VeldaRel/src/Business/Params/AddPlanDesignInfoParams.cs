namespace VeldaRel.Business.Params
{
    public class AddPlanDesignInfoParams
    {
        public int AccountId { get; set; }

        public string FileName { get; set; }

        public int FileSize { get; set; }

        public int GradeId { get; set; }

        public string Guid { get; set; }

        public int LearnOrTeachType { get; set; }

        public string Name { get; set; }

        public int SchoolStageId { get; set; }

        public string SourceFileName { get; set; }

        public int SubjectId { get; set; }
    }
}
