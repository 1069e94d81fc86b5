using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; ActivityIdList is null unless a list is assigned.
    /// </summary>
    public class DeleteActivityListParams
    {
        public int AccountId { get; set; }

        public IList<int> ActivityIdList { get; set; }
    }
}
