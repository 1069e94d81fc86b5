namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Download request; ActivityGuid and QuestionGuid are null until set.
    /// </summary>
    public class StudentActivityAnswersDownloadParams
    {
        public string ActivityGuid { get; set; }

        public string QuestionGuid { get; set; }

        public int StudentId { get; set; }
    }
}
