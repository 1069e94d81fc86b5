namespace VeldaRel.Business.Params
{
    public class ActivityInfoParams
    {
        public int AccountId { get; set; }

        public int AnswerCount { get; set; }

        public decimal AnswerRate { get; set; }

        public int ClassId { get; set; }

        public int CorrectCount { get; set; }

        public decimal CorrectRate { get; set; }

        public string FileName { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public int QuestionCount { get; set; }

        public int SubjectId { get; set; }

        public int TypeCode { get; set; }
    }
}
