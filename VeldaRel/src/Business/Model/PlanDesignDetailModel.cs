using System;

namespace VeldaRel.Business.Model
{
    public class PlanDesignDetailModel
    {
        public string AccountName { get; set; }

        public DateTime CreateTime { get; set; }

        public int FileSize { get; set; }

        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public int Id { get; set; }

        public bool IsOwn { get; set; }

        public string Name { get; set; }

        public int SchoolStageId { get; set; }

        public string SchoolStageName { get; set; }

        public int SubjectId { get; set; }

        public string SubjectName { get; set; }
    }
}
