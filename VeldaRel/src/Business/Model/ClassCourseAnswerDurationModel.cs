using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class ClassCourseAnswerDurationModel
    {
        public IList<WatchCountStatiModel> AnswerStatiList { get; set; }

        /// <summary>
        /// AveDuration is a double, so averages keep fractional values.
        /// </summary>
        public double AveDuration { get; set; }
    }
}
