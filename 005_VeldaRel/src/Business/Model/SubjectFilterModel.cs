namespace VeldaRel.Business.Model
{
    public class SubjectFilterModel
    {
        public int SubjectId { get; set; }

        public string SubjectName { get; set; }
    }
}
