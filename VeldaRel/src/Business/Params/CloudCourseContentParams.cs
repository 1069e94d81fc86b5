using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Content upload parameters; string fields are null until set, and Duration defaults to 0.
    /// </summary>
    public class CloudCourseContentParams
    {
        public int Duration { get; set; }

        public string FileName { get; set; }

        public string Guid { get; set; }

        public string StreamFileName { get; set; }

        public int TeacherId { get; set; }

        public string ThumbFileName { get; set; }

        public DradarelCourseContentType Type { get; set; }
    }
}
