namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Third-party login request; Account, Password and Thirdcode are null until set.
    /// </summary>
    public class LoginByThirdOfNewWkAccountParams
    {
        public string Account { get; set; }

        public string Password { get; set; }

        public string Thirdcode { get; set; }
    }
}
