namespace VeldaRel.Business.Params
{
    public class AllowStudentWatchParams
    {
        public int AllowWatch { get; set; }

        public int ClassId { get; set; }

        public int CourseId { get; set; }
    }
}
