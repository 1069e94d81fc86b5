namespace VeldaRel.Business.Params
{
    public class ClassCourseFilterParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }
    }
}
