namespace VeldaRel.Business.Params
{
    public class ClassIsNeedSetGradeParams
    {
        public int ClassId { get; set; }

        public int StudentId { get; set; }
    }
}
