namespace VeldaRel.Business.Model
{
    public class NotationScoreBackModel
    {
        public string NotationGuid { get; set; }

        public long NotationVersion { get; set; }
    }
}
