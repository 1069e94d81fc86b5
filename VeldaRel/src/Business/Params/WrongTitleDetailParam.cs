namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Detail query; SearchType and Type are separate ints, each defaulting to 0.
    /// </summary>
    public class WrongTitleDetailParam
    {
        public int ActivityId { get; set; }

        public int CourseId { get; set; }

        public int QuestionId { get; set; }

        public int SearchType { get; set; }

        public int StudentId { get; set; }

        public int Type { get; set; }
    }
}
