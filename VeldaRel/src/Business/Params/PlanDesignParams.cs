namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Request keyed by Md5 string plus Type; Md5 is null until set.
    /// </summary>
    public class PlanDesignParams
    {
        public string Md5 { get; set; }

        public int Type { get; set; }
    }
}
