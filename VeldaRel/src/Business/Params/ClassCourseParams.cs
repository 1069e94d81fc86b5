using System;

namespace VeldaRel.Business.Params
{
    public class ClassCourseParams
    {
        public int ClassId { get; set; }

        public int CourseTypes { get; set; }

        /// <summary>
        /// Nullable, so an unset bound stays null rather than becoming DateTime.MinValue.
        /// </summary>
        public DateTime? EndTime { get; set; }

        public int GradeId { get; set; }

        public string KeyWord { get; set; }

        public bool OrderAsc { get; set; }

        public string OrderBy { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public DateTime? StartTime { get; set; }

        public int StudentId { get; set; }

        public int StudyStatus { get; set; }

        public int SubjectId { get; set; }
    }
}
