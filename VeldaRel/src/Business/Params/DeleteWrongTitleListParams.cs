using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; IdList is null until assigned, and Type defaults to 0.
    /// </summary>
    public class DeleteWrongTitleListParams
    {
        public IList<int> IdList { get; set; }

        public int StudentId { get; set; }

        public int Type { get; set; }
    }
}
