using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Filter tree for one school: SchoolStageList → grades → subjects → types.
    /// </summary>
    public class SchoolFilterModel
    {
        public int SchoolId { get; set; }

        public string SchoolName { get; set; }

        public IList<StageFilterModel> SchoolStageList { get; set; }

        /// <summary>
        /// Alias of SchoolStageList: the same reference, null when that is null, and not separately
        /// settable.
        /// </summary>
        public IList<StageFilterModel> StageList => SchoolStageList;
    }
}
