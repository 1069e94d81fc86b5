namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Course list query; paging and filter ids all default to 0, and KeyWord defaults to null.
    /// </summary>
    public class CloudCourseParams
    {
        public int CourseTypes { get; set; }

        public int GradeId { get; set; }

        public string KeyWord { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int SchoolStageId { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }
    }
}
