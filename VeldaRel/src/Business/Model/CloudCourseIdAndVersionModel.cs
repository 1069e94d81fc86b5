namespace VeldaRel.Business.Model
{
    public class CloudCourseIdAndVersionModel
    {
        public int CourseId { get; set; }

        public long ExtendVersion { get; set; }

        public long InfoVersion { get; set; }

        public long Version { get; set; }
    }
}
