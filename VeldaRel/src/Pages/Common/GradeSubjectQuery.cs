/*
 * Holds grade and subject ids and names plus a Suc flag. GetQueryDes builds a label from the names
 * only, treating null, blank or 全部 as unset.
 */
using System;

namespace VeldaRel.Pages.Common
{
    public class GradeSubjectQuery
    {
        public int GradeId;
        public string GradeName;
        public int SubjectId;
        public string SubjectName;
        public bool Suc = false;

        public string GetQueryDes()
        {
            // When both names are unset, the label is 全部 rather than an empty string.
            if ((this.GradeName == "全部" || String.IsNullOrWhiteSpace(this.GradeName)) &&
                (this.SubjectName == "全部" || String.IsNullOrWhiteSpace(this.SubjectName)))
            {
                return "全部";
            }
            else
            {
                string desc = string.Empty;
                if (this.GradeName != "全部" && !String.IsNullOrWhiteSpace(this.GradeName))
                {
                    // The separator space is added even if no subject follows, so a grade alone
                    // such as G1 yields "G1 ".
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
