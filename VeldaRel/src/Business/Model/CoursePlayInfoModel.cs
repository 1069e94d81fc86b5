namespace VeldaRel.Business.Model
{
    public class CoursePlayInfoModel
    {
        public long CourseFileVersion { get; set; }

        public string CourseGuid { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public string VideoUrl { get; set; }
    }
}
