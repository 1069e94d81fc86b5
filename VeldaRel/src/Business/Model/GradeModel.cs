namespace VeldaRel.Business.Model
{
    public class GradeModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
