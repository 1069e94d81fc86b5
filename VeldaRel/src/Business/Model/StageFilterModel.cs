using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class StageFilterModel
    {
        public IList<GradeFilterModel> GradeList { get; set; }

        /// <summary>
        /// Alias of GradeList: the same reference, null when that is null, and not separately
        /// settable.
        /// </summary>
        public IList<GradeFilterModel> Grades => GradeList;

        public int SchoolStageId { get; set; }

        public string SchoolStageName { get; set; }
    }
}
