namespace VeldaRel.Business.Model
{
    public class AuthenPhoneEmailModel
    {
        /// <summary>
        /// Only Email and Phone are carried.
        /// </summary>
        public string Email { get; set; }

        public string Phone { get; set; }
    }
}
