namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Carries the whole record as one string; null until set.
    /// </summary>
    public class WatchRecordParams
    {
        public string strRecord { get; set; }
    }
}
