/*
 * Holds a stage, grade and subject as id and name pairs, filled either from ids with names looked
 * up through PublicBusiness or from names given by the caller.
 */
using System.Diagnostics.CodeAnalysis;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Common.Other
{
    public class CourseCategory
    {
        public int StageId { get; set; }
        public string StageName { get; set; }
        public int GradeId { get; set; }
        public string GradeName { get; set; }
        public int SubjectId { get; set; }
        public string SubjectName { get; set; }
        /// <summary>
        /// Neither constructor sets Suc, so it stays false until assigned.
        /// </summary>
        public bool Suc { get; set; }
        public string CategoryDes
        {
            // Names are joined with no separator, and a null one adds nothing: stage "A", grade
            // null and subject "C" give "AC".
            get {return StageName + GradeName + SubjectName; }
        }

        public CourseCategory() { }
        public CourseCategory(int stageId, int gradeId, int subjectId)
        {
            StageId = stageId;
            StageName = PublicBusiness.GetStageName(stageId);
            GradeId = gradeId;
            GradeName = PublicBusiness.GetGradeName(gradeId);
            SubjectId = subjectId;
            SubjectName = PublicBusiness.GetSubjectName(subjectId);
        }

        public CourseCategory(int stageId, string stageName, int gradeId, string gradeName, int subjectId, string subjectName)
        {
            StageId = stageId;
            StageName = stageName;
            GradeId = gradeId;
            GradeName = gradeName;
            SubjectId = subjectId;
            SubjectName = subjectName;
        } 
    }
}
