using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class GradeFilterModel
    {
        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public IList<SubjectFilterModel> SubjectList { get; set; }

        /// <summary>
        /// Same list reference as SubjectList, not a copy. It is null whenever SubjectList is null,
        /// and edits through either name show in both.
        /// </summary>
        public IList<SubjectFilterModel> Subjects => SubjectList;
    }
}
