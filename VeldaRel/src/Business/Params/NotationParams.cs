namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Notation submission. NotationGuid and NotationUrl are null until set, and Score defaults to
    /// 0.
    /// </summary>
    public class NotationParams
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public string NotationGuid { get; set; }

        public int NotationType { get; set; }

        public string NotationUrl { get; set; }

        public int QuestionId { get; set; }

        public int Score { get; set; }

        public int StudentId { get; set; }

        public int TeacherId { get; set; }
    }
}
