namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Password set request; WkAccountId is an int and WkPassword a string.
    /// </summary>
    public class ThirdSetWkPasswordParams
    {
        public string ThirdAccount { get; set; }

        public string Thirdcode { get; set; }

        public int WkAccountId { get; set; }

        public string WkPassword { get; set; }
    }
}
