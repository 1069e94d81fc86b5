using SQLite;
using System;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化机构代码
    /// </summary>
    public class AgencyCodeInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 机构代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 上一次登录的时间
        /// </summary>
        public DateTime LastTime { get; set; }
    }
}
