using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; CourseIdList is null unless a list is assigned.
    /// </summary>
    public class DeleteCloudCourseParams
    {
        public IList<int> CourseIdList { get; set; }

        public int TeacherId { get; set; }
    }
}
