namespace VeldaRel.Business.Model
{
    public class NotationModel
    {
        public string AnswerFile { get; set; }

        public int QuestionId { get; set; }

        public int StudentId { get; set; }

        public string SubjectiveGuid { get; set; }

        public long SubjectiveVersion { get; set; }
    }
}
