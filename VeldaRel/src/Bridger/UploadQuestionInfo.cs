namespace VeldaRel.Bridger
{
    /// <summary>
    /// A question waiting for upload. AllInfo true uploads the question with its content; false
    /// uploads its info only.
    /// </summary>
    public class UploadQuestionInfo
    {
        public DradarelQuestion DradarelQuestion { get; set; }

        public int CourseId { get; set; }

        public bool AllInfo { get; set; }
    }
}
