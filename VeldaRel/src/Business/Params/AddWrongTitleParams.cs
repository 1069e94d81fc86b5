namespace VeldaRel.Business.Params
{
    public class AddWrongTitleParams
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int QuestionId { get; set; }

        public int StudentId { get; set; }
    }
}
