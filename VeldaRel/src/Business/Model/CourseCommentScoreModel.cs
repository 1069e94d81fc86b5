namespace VeldaRel.Business.Model
{
    public class CourseCommentScoreModel
    {
        public int Id { get; set; }

        public string CommentTypeName { get; set; }

        public double Score { get; set; }
    }
}
