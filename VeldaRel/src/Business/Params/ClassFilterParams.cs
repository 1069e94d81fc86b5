namespace VeldaRel.Business.Params
{
    public class ClassFilterParams
    {
        public int AccountId { get; set; }

        public string CourseGuid { get; set; }
    }
}
