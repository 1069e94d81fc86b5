using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class CloudCourseDownloadModel
    {
        /// <summary>
        /// Nested question models travel with the course; the list may be null when none are sent.
        /// </summary>
        public IList<CloudQuestionDownloadModel> CloudQuestionList { get; set; }

        public string ExtendGuid { get; set; }

        public long ExtendVersion { get; set; }

        public string FileName { get; set; }

        public int GradeId { get; set; }

        public string Guid { get; set; }

        public string InfoFileName { get; set; }

        public long InfoVersion { get; set; }

        public string Name { get; set; }

        public int SchoolStageId { get; set; }

        public int SubjectId { get; set; }

        public string Tag { get; set; }

        public long Version { get; set; }
    }
}
