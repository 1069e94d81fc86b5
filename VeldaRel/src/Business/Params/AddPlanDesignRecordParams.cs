namespace VeldaRel.Business.Params
{
    public class AddPlanDesignRecordParams
    {
        public int AccountId { get; set; }

        public int LearnOrTeachType { get; set; }

        public string LearnPlanGuid { get; set; }

        public int LearnPlanId { get; set; }
    }
}
