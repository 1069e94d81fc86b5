namespace VeldaRel.Business.Model
{
    public class CourseOrQuestionTypeFilterModel
    {
        public int TypeCode { get; set; }

        public string TypeName { get; set; }
    }
}
