namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Request parameters; ClassId and StudentId are 0 until set.
    /// </summary>
    public class ClassSubjectListOfStudentParam
    {
        public int ClassId { get; set; }

        public int StudentId { get; set; }
    }
}
