namespace VeldaRel.Business.Params
{
    public class ActiveChangeAccountByPhone
    {
        public string Account { get; set; }

        public string AuthCode { get; set; }

        public string Password { get; set; }

        public string Phone { get; set; }
    }
}
