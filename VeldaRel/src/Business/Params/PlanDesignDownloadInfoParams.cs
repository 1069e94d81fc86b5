namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Download info request; LearnPlanId and Type default to 0.
    /// </summary>
    public class PlanDesignDownloadInfoParams
    {
        public int LearnPlanId { get; set; }

        public int Type { get; set; }
    }
}
