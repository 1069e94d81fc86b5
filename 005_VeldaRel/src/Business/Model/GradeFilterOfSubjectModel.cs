namespace VeldaRel.Business.Model
{
    public class GradeFilterOfSubjectModel
    {
        public int GradeId { get; set; }

        public string GradeName { get; set; }
    }
}
