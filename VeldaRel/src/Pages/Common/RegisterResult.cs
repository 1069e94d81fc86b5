namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// A plain field holder with no logic; its fields start as false and null.
    /// </summary>
    public class RegisterResult
    {
        public bool Suc;
        /// <summary>
        /// 账号
        /// </summary>
        public string Account;

		/// <summary>
		/// 密码
		/// </summary>
		public string Password;        
    }
}
