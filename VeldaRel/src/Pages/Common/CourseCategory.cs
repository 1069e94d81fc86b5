/*
 * Holds a stage, grade and subject choice by id and name, with Suc telling whether the picker was
 * confirmed.
 */
namespace VeldaRel.Pages.Common
{
    public class CourseCategory
    {
        public int StageId;

        public string StageName;

        public int GradeId;

        public string GradeName;

        public int SubjectId;

        public string SubjectName;

        public bool Suc;

        //===================================================================
        //The auxiliary function oriented users
        //===================================================================
        //-------------------------------------------------------------------
        //Get the course classification description
        //-------------------------------------------------------------------
        public string GetCategoryDes()
        {
            // Joins the three names with no separator, and a null name adds nothing; StageName
            // "A", GradeName null and SubjectName "C" give "AC".
            return StageName + GradeName + SubjectName;
        }
    }
}
