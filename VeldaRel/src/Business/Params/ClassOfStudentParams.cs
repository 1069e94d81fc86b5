namespace VeldaRel.Business.Params
{
    public class ClassOfStudentParams
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int StudentId { get; set; }
    }
}
