namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Password change request; OldPassword and NewPassword are both sent.
    /// </summary>
    public class ModifyPasswordParam
    {
        public string Account { get; set; }

        public string NewPassword { get; set; }

        public string OldPassword { get; set; }
    }
}
