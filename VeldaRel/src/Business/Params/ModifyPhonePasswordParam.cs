namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Password reset by phone; PhoneCode accompanies Phone and NewPassword.
    /// </summary>
    public class ModifyPhonePasswordParam
    {
        public string NewPassword { get; set; }

        public string Phone { get; set; }

        public string PhoneCode { get; set; }
    }
}
