namespace VeldaRel.Business.Params
{
    public class ClassCourseQuestionStatDetailParam
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int QuestionId { get; set; }
    }
}
