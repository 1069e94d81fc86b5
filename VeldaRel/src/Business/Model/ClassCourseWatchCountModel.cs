using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class ClassCourseWatchCountModel
    {
        /// <summary>
        /// Per-entry watch counts; the same item type appears in ClassCourseAnswerDurationModel.
        /// </summary>
        public IList<WatchCountStatiModel> WatchCountStatiList { get; set; }
    }
}
