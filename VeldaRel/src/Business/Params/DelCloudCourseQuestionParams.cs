using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; QuestionIdList is null unless a list is assigned.
    /// </summary>
    public class DelCloudCourseQuestionParams
    {
        public int CourseId { get; set; }

        public IList<int> QuestionIdList { get; set; }
    }
}
