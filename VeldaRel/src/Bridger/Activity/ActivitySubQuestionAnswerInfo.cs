namespace VeldaRel.Bridger.Activity
{
    /// <summary>
    /// One student's answer to a question of an activity, as sent to the server.
    /// </summary>
    public class ActivitySubQuestionAnswerInfo
    {
        public int StudentId { get; set; }

        public int Answer { get; set; }

        public string ListenListStr { get; set; }

        public string AnswerFileName { get; set; }

        /// <summary>
        /// Guid of the student's answer package.
        /// </summary>
        public string SubjectiveGuid { get; set; }
    }
}
