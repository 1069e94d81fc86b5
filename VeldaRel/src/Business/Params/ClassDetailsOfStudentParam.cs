namespace VeldaRel.Business.Params
{
    public class ClassDetailsOfStudentParam
    {
        public int ClassId { get; set; }

        public int StudentId { get; set; }
    }
}
