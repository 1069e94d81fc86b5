using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Question upload parameters. RightAnswer is a short and RightListenListStr is a separate
    /// string, and both are carried independently.
    /// </summary>
    public class CloudQuestionParams
    {
        public int CourseId { get; set; }

        public string FileName { get; set; }

        public int GradeId { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public QuestionType QuestionType { get; set; }

        public short RightAnswer { get; set; }

        public string RightListenListStr { get; set; }

        public int SchoolStageId { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }
    }
}
