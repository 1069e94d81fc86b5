namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Login that also carries WkAccount and WkPassword alongside the third-party credentials.
    /// </summary>
    public class LoginByThirdOfBindingWkAccountParams
    {
        public string Account { get; set; }

        public string Password { get; set; }

        public string Thirdcode { get; set; }

        public string WkAccount { get; set; }

        public string WkPassword { get; set; }
    }
}
