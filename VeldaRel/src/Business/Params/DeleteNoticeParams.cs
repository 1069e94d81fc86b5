using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; NoticeIdList is the only field and is null until set.
    /// </summary>
    public class DeleteNoticeParams
    {
        public IList<int> NoticeIdList { get; set; }
    }
}
