using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using SQLite;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化标签历史数据库
    /// </summary>
    public class TagRecordDatabase
    {
        /// <summary>
        /// 全局注册仓库类
        /// </summary>
        private static TagRecordDatabase _database;

        /// <summary>
        /// 单例实例化
        /// </summary>
        public static TagRecordDatabase Instance()
        {
            // Built on first call; the constructor creates the table. Every method opens its own
            // connection to the same file.
            return _database ?? (_database = new TagRecordDatabase());
        }

        /// <summary>
        /// 数据库地址
        /// </summary>
        private readonly string _file = SitePathConst.DatabaseFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TagRecordDatabase()
        {
            Create();
        }

        /// <summary>
        /// create table
        /// </summary>
        private void Create()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_file))
                {
                    return;
                }

                // Keeps the folder part up to and including the last backslash. For example,
                // C:\a\b.db gives C:\a\.
                var path = _file.Substring(0, _file.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                using (var conn = new SQLiteConnection(_file, false))
                {
                    // CreateTable makes the table only when it is missing, so this can run on
                    // every start.
                    conn.CreateTable<TagRecord>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// insert::
        /// 已存在的标签只更新使用时间，否则插入一条新纪录
        /// </summary>
        public void Insert(IEnumerable<string> tags, int recordId)
        {
            // There is no transaction: if one tag fails, the tags before it stay written and the
            // rest are skipped. The error is only logged.
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    foreach (var tag in tags)
                    {
                        // A tag listed twice finds the row inserted just before, so its second
                        // occurrence only updates the time.
                        var old = conn.Query<TagRecord>("select * from TagRecord where RecordId=? and Tag=?", recordId, tag).FirstOrDefault();
                        if (old == null)
                        {
                            conn.Insert(new TagRecord { RecordId = recordId, Tag = tag, LastTime = DateTime.Now });
                        }
                        else
                        {
                            old.LastTime = DateTime.Now;
                            conn.Update(old);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete(TagRecord record)
        {
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    conn.Delete(record);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 排序查询：该账户最近使用的count个标签
        /// </summary>
        public List<TagRecord> SelectAll(int count, int recordId)
        {
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // Returns the newest tags first for this RecordId; in SQLite a negative count
                    // means no limit. On any error an empty list comes back, never null.
                    return conn.Query<TagRecord>("select * from TagRecord where RecordId=? Order By LastTime DESC LIMIT ?", recordId, count);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return new List<TagRecord>();
            }
        }
    }
}
