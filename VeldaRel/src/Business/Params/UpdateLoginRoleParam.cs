using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Role update; Type is the UserType enum, not an int.
    /// </summary>
    public class UpdateLoginRoleParam
    {
        public string Account { get; set; }

        public UserType Type { get; set; }
    }
}
