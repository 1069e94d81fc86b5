using SQLite;
using System;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化标签历史
    /// </summary>
    public class TagRecord
    {
        /// <summary>
        /// 主键
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 所属账户Id（游客为0）
        /// </summary>
        public int RecordId { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 上一次使用的时间
        /// </summary>
        public DateTime LastTime { get; set; }
    }
}
