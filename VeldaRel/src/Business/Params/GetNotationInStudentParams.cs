namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Notation query for a student; all three ids default to 0.
    /// </summary>
    public class GetNotationInStudentParams
    {
        public int ClassId { get; set; }

        public int CourseId { get; set; }

        public int StudentId { get; set; }
    }
}
