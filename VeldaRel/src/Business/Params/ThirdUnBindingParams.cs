namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Unbinding request; ThirdAccount and Thirdcode are null until set.
    /// </summary>
    public class ThirdUnBindingParams
    {
        public string ThirdAccount { get; set; }

        public string Thirdcode { get; set; }

        public int WkAccountId { get; set; }
    }
}
