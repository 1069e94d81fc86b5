namespace VeldaRel.Business.Params
{
    public class CheckCloudQuestionInfoParam
    {
        public string Guid { get; set; }

        public int TeacherId { get; set; }
    }
}
