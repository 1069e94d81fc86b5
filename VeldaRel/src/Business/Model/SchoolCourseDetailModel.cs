using System;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class SchoolCourseDetailModel
    {
        public string AccountName { get; set; }

        public DateTime CreateTime { get; set; }

        public int Duration { get; set; }

        public string ExtendGuid { get; set; }

        public int ExtendNum { get; set; }

        public long ExtendVersion { get; set; }

        public string FileName { get; set; }

        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public string Guid { get; set; }

        public int Id { get; set; }

        public bool IsOwn { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public int QuestionCount { get; set; }

        public int SchoolStageId { get; set; }

        public string SchoolStageName { get; set; }

        public int SubjectId { get; set; }

        public string Tag { get; set; }

        public DradarelCourseContentType Type { get; set; }

        public int WatchCount { get; set; }
    }
}
