using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class JoinClassModel
    {
        /// <summary>
        /// Root of the filter tree: stage → GradeList → SubjectList → TypeList. Any level may be
        /// null.
        /// </summary>
        public IList<StageFilterModel> StageList { get; set; }
    }
}
