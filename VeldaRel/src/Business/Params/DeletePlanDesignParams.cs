using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; IdList is null until assigned, and LearnOrTeachType defaults to 0.
    /// </summary>
    public class DeletePlanDesignParams
    {
        public int AccountId { get; set; }

        public IList<int> IdList { get; set; }

        public int LearnOrTeachType { get; set; }
    }
}
