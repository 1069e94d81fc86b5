namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Plain login request; Account and Password are null until set.
    /// </summary>
    public class LoginParams
    {
        public string Account { get; set; }

        public string Password { get; set; }
    }
}
