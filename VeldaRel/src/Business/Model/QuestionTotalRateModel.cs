namespace VeldaRel.Business.Model
{
    public class QuestionTotalRateModel
    {
        public float TotalAccurateRate { get; set; }

        public float TotalResponseRate { get; set; }
    }
}
