namespace VeldaRel.Business.Model
{
    public class NotationFileInfoModel
    {
        public string NotationGuid { get; set; }

        public string NotationUrl { get; set; }

        public long NotationVersion { get; set; }
    }
}
