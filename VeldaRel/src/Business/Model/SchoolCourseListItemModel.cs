using System;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class SchoolCourseListItemModel
    {
        public DateTime CreateTime { get; set; }

        public int Duration { get; set; }

        public string Guid { get; set; }

        public int Id { get; set; }

        public bool IsOwn { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public int PublishClassCount { get; set; }

        public int QuestionCount { get; set; }

        public string Tag { get; set; }

        public DradarelCourseContentType Type { get; set; }
    }
}
