using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; CourseIdList is null unless a list is assigned.
    /// </summary>
    public class DeleteClassCourseParams
    {
        public int AccountId { get; set; }

        public int ClassId { get; set; }

        public IList<int> CourseIdList { get; set; }
    }
}
