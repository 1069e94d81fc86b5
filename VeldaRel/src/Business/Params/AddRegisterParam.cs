namespace VeldaRel.Business.Params
{
    public class AddRegisterParam
    {
        public string Account { get; set; }

        public string AuthenCode { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }
    }
}
