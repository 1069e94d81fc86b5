/*
 * Holds the same filter as GradeSubjectQuery with an added stage level. GetQueryDes joins the
 * stage, grade and subject names in that order, treating null, blank or 全部 as unset, and ignores
 * the ids and the Suc flag.
 */
using System;

namespace VeldaRel.Pages.Common
{
    public class StageGradeSubjectQuery
    {
        public int StageId;
        public string StageName;
        public int GradeId;
        public string GradeName;
        public int SubjectId;
        public string SubjectName;
        public bool Suc = false;

        public string GetQueryDes()
        {
            // The label is 全部 only when all three names are unset.
            if ((this.StageName == "全部" || string.IsNullOrWhiteSpace(this.StageName)) &&
                (this.GradeName == "全部" || String.IsNullOrWhiteSpace(this.GradeName)) &&
                (this.SubjectName == "全部" || String.IsNullOrWhiteSpace(this.SubjectName)))
            {
                return "全部";
            }
            else
            {
                string desc = string.Empty;
                if (this.StageName != "全部" && !string.IsNullOrWhiteSpace(this.StageName))
                {
                    // Stage and grade each append a trailing space, so stage S and grade G with no
                    // subject give "S G ".
                    desc += this.StageName + " ";
                }
                if (this.GradeName != "全部" && !String.IsNullOrWhiteSpace(this.GradeName))
                {
                    desc += this.GradeName + " ";
                }
                if (this.SubjectName != "全部" && !String.IsNullOrWhiteSpace(this.SubjectName))
                {
                    desc = desc + this.SubjectName;
                }
                return desc;
            }
        }
    }
}
