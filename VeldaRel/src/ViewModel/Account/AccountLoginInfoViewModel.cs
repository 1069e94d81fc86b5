namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 登录下拉列表的一项：历史账号，或机构代码（Account 为代码，无密码）
    /// </summary>
    public class AccountLoginInfoViewModel
    {
        public int Id { get; set; }

        public string Account { get; set; }

        public string Password { get; set; }
    }
}
