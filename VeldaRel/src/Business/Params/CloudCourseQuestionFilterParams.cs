namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Question filter parameters; AccountId and Type are plain ints defaulting to 0.
    /// </summary>
    public class CloudCourseQuestionFilterParams
    {
        public int AccountId { get; set; }

        public int Type { get; set; }
    }
}
