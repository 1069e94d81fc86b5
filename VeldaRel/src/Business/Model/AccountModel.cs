using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Result model of CommandOfGoLogin and the three LoginByThird commands.
    /// </summary>
    public class AccountModel
    {
        public string Account { get; set; }

        public int AccountSource { get; set; }

        public bool ActiveStatus { get; set; }

        public int ConfigJson { get; set; }

        public int Days { get; set; }

        public string Email { get; set; }

        public int Id { get; set; }

        public int IsAuthen { get; set; }

        public bool IsChangePassWord { get; set; }

        public bool IsNewNotice { get; set; }

        public string LogoName { get; set; }

        public string NEAccId { get; set; }

        public string NEToken { get; set; }

        public string NickName { get; set; }

        public string Phone { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// UserType is an enum, unlike AccountSource, which stays an int.
        /// </summary>
        public UserType UserType { get; set; }
    }
}
