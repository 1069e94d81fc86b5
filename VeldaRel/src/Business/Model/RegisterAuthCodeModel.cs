namespace VeldaRel.Business.Model
{
    public class RegisterAuthCodeModel
    {
        public string AuthCodeToken { get; set; }

        public string RightAuthCode { get; set; }
    }
}
