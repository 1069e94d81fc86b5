namespace VeldaRel.Business.Model
{
    public class StudentAnswersBackModel
    {
        public int QuestionId { get; set; }

        public long SubjectiveVersion { get; set; }
    }
}
