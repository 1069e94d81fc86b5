namespace VeldaRel.Business.Model
{
    public class CloudQuestionIdAndVersionModel
    {
        public long InfoVersion { get; set; }
    }
}
