/*
 * Holds the grade, subject and content type chosen in a query dialog, and whether it was
 * confirmed.
 */
namespace VeldaRel.Pages.Query
{
    public class ClassCourseQuery
    {
        public int GradeId;
        public string GradeName;
        public int SubjectId;
        public string SubjectName;
        public int DradarelType;
        public string DradarelTypeName;

        public bool Suc;
    }
}
