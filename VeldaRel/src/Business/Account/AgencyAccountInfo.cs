using SQLite;
using System;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化机构账户数据库
    /// </summary>
    public class AgencyAccountInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 机构账户
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 机构密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 上一次登录的时间
        /// </summary>
        public DateTime LastTime { get; set; }
    }
}
