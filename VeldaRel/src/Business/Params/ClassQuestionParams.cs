namespace VeldaRel.Business.Params
{
    public class ClassQuestionParams
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
