namespace VeldaRel.Business.Params
{
    public class AddRatingCommentParams
    {
        public int AccountId { get; set; }

        public string Content { get; set; }

        public int CourseId { get; set; }

        public int Score { get; set; }

        public int SourceCode { get; set; }

        public int TypeCode { get; set; }
    }
}
