namespace VeldaRel.Business.Model
{
    public class CourseCommentInfoModel
    {
        public double Average { get; set; }

        public double AverageOfStudent { get; set; }

        public double AverageOfTeacher { get; set; }

        public bool IsComment { get; set; }

        public int IsOpen { get; set; }
    }
}
