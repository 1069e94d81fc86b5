using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class QuestionDetailModel
    {
        public string FileName { get; set; }

        public int GradeId { get; set; }

        public string Guid { get; set; }

        public long InfoVersion { get; set; }

        public string Name { get; set; }

        public string OptionContent { get; set; }

        public List<string> Options { get; set; }

        public string PicUrl { get; set; }

        public int SchoolStageId { get; set; }

        public int SubjectId { get; set; }

        public long Version { get; set; }
    }
}
