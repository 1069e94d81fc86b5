using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class CheckActivityInfoModel
    {
        public int ActivityId { get; set; }

        /// <summary>
        /// Per-question versions, alongside the activity-level Version.
        /// </summary>
        public IList<QuestionVersionInfoModel> QuestionGuidList { get; set; }

        public long Version { get; set; }
    }
}
