namespace VeldaRel.Business.Params
{
    public class ClassDetailOfTeacherParam
    {
        public int ClassId { get; set; }

        public int TeacherId { get; set; }
    }
}
