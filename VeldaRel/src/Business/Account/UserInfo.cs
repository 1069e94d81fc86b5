using SQLite;
using System;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化用户账户
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 用户账户
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 上一次登录的时间
        /// </summary>
        public DateTime LastTime { get; set; }

        /// <summary>
        /// 学段
        /// </summary>
        public int StageId { get; set; }

        /// <summary>
        /// 年级
        /// </summary>
        public int GradeId { get; set; }

        /// <summary>
        /// 学科
        /// </summary>
        public int SubjectId { get; set; }
    }
}
