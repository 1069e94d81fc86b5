namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Detail request; LearnPlanId, TeacherId and Type default to 0.
    /// </summary>
    public class PlanDesignDetailParams
    {
        public int LearnPlanId { get; set; }

        public int TeacherId { get; set; }

        public int Type { get; set; }
    }
}
