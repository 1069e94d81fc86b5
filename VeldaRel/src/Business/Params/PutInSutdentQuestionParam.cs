namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Submission parameters; Duration is an int defaulting to 0.
    /// </summary>
    public class PutInSutdentQuestionParam
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int Duration { get; set; }

        public int StudentId { get; set; }
    }
}
