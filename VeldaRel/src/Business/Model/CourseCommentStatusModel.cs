namespace VeldaRel.Business.Model
{
    public class CourseCommentStatusModel
    {
        public double Average { get; set; }

        public bool IsCommented { get; set; }

        public int IsOpen { get; set; }
    }
}
