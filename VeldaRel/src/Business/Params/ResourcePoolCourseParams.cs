using System;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Resource pool query. StartTime and EndTime are nullable so an unset range stays
    /// distinguishable, while the int filters cannot tell unset from 0.
    /// </summary>
    public class ResourcePoolCourseParams
    {
        public int CourseTypes { get; set; }

        public DateTime? EndTime { get; set; }

        public int GradeId { get; set; }

        public string KeyWord { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int SchoolId { get; set; }

        public int SchoolStageId { get; set; }

        public int SearchType { get; set; }

        public int SortType { get; set; }

        public DateTime? StartTime { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }
    }
}
