namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Two independent sets of the same list shape: one for students and one for teachers.
    /// </summary>
    public class CommonStuAndTeaModel
    {
        public SchoolStageGradeSubjectListModel StudentCommon { get; set; }

        public SchoolStageGradeSubjectListModel TeacherCommon { get; set; }
    }
}
