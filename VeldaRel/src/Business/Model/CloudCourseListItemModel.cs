using System;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    public class CloudCourseListItemModel
    {
        public int Id { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Enum type comes from the Bridger layer, so these models depend on
        /// VeldaRel.Bridger.Course.
        /// </summary>
        public DradarelCourseContentType Type { get; set; }

        public DateTime CreateTime { get; set; }

        public int Duration { get; set; }

        public int QuestionCount { get; set; }

        public int PublishClassCount { get; set; }

        public string Tag { get; set; }

        public string PicUrl { get; set; }
    }
}
