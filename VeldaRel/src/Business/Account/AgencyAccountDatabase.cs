/*
 * Stores agency accounts with their password and last login time in the shared local SQLite file,
 * through sqlite-net. Instance() lazily builds one shared object whose constructor creates the
 * folder and the AgencyAccountInfo table. Each method opens its own short-lived connection on that
 * path. Insert is an upsert keyed on the Account string: an existing row only gets its Password
 * and LastTime refreshed. GetLastOne and the SelectAll overloads order by LastTime, so the account
 * saved with the latest time comes first. Exceptions are logged and turned into null, an empty
 * list or no effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using SQLite;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 本地化机构账户数据库
    /// </summary>
    public class AgencyAccountDatabase
    {
        /// <summary>
        /// 全局注册仓库类
        /// </summary>
        private static AgencyAccountDatabase _database;

        /// <summary>
        /// 单例实例化
        /// </summary>
        public static AgencyAccountDatabase Instance()
        {
            // The first call constructs and caches the object, running Create; later calls reuse
            // it. The constructor is public, so direct new calls create further objects on the
            // same file.
            var dbInstance = _database ?? (_database = new AgencyAccountDatabase());

            return dbInstance;
        }

        /// <summary>
        /// 数据库地址
        /// </summary>
        private readonly string _file = SitePathConst.DatabaseFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AgencyAccountDatabase()
        {
            // Ensures the table exists before any other method touches it.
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

                // Keeps everything up to and including the last backslash, so D:\app\data.db gives
                // D:\app\. Without a backslash the result is empty, CreateDirectory throws, and
                // the catch logs the error with no table created.
                var path = _file.Substring(0, _file.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The false argument is sqlite-net's storeDateTimeAsTicks flag. Every connection
                // in this class passes the same value, so LastTime is written and read in one
                // consistent form.
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // Creates the table if missing; existing rows are kept, so this can run on
                    // every construction.
                    conn.CreateTable<AgencyAccountInfo>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);                
            }
        }

        /// <summary>
        /// insert::
        /// 如果已存在则更改密码否者插入一条新纪录
        /// </summary>
        public void Insert(AgencyAccountInfo info)
        {
            try
            {
                // Looks up by the Account string; if duplicates exist, the first row returned is
                // the one updated.
                var infoOld = this.Select(info.Account);
                if (infoOld == null)
                {
                    using (var conn = new SQLiteConnection(_file, false))
                    {
                        conn.Insert(info);
                    }
                }
                else
                {
                    // Only Password and LastTime are copied onto the stored row, which keeps its
                    // Id for Update. Any other values in info are ignored when the account already
                    // exists.
                    infoOld.Password = info.Password;
                    infoOld.LastTime = info.LastTime;
                    this.Updata(infoOld);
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
        public void Delete(string code)
        {
            try
            {
                // A missing account gives null here, and that null goes to Delete; any resulting
                // exception is logged.
                var info = this.Select(code);
                using (var conn = new SQLiteConnection(_file, false))
                {
                    conn.Delete(info);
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
        public void Delete(int id)
        {
            try
            {
                // Here Select(int) filters on the Id primary key.
                var info = this.Select(id);
                using (var conn = new SQLiteConnection(_file, false))
                {
                    conn.Delete(info);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public AgencyAccountInfo Select(string account)
        {
            try
            {
                AgencyAccountInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The ? placeholder binds account as a parameter; the table name is the class
                    // name, as sqlite-net maps it by default.
                    var sql = "Select * from AgencyAccountInfo where Account=?";
                    var list = conn.Query(new TableMapping(typeof(AgencyAccountInfo)), sql, account);
                    // Returns only the first match. A missing row and a failed query both return
                    // null.
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AgencyAccountInfo;
                    }
                }

                return row;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public AgencyAccountInfo Select(int id)
        {
            try
            {
                AgencyAccountInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The int is inserted into the SQL text; for example, 7 gives "where Id=7".
                    var sql = $"Select * from AgencyAccountInfo where Id={id}";
                    var list = conn.Query(new TableMapping(typeof(AgencyAccountInfo)), sql);
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AgencyAccountInfo;
                    }
                }

                return row;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Updata(AgencyAccountInfo info)
        {
            try
            {
                // Update matches on the primary key Id, so info must come from a stored row.
                using (var conn = new SQLiteConnection(_file, false))
                { conn.Update(info); }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 获取最后一个
        /// </summary>
        public AgencyAccountInfo GetLastOne()
        {
            // The constant becomes "LIMIT 1". The row with the largest LastTime is returned, which
            // is the account most recently passed to Insert whenever callers set LastTime to the
            // login time.
            var sql = $"select * from AgencyAccountInfo Order By LastTime DESC LIMIT {1}";
            AgencyAccountInfo info = null;
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    var list = conn.Query(new TableMapping(typeof(AgencyAccountInfo)), sql);
                    // Takes the first element and stops. info stays null when the table is empty
                    // or the query fails.
                    foreach (var obj in list)
                    {
                        info = obj as AgencyAccountInfo;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }

            return info;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<AgencyAccountInfo> SelectAll()
        {
            var sql = $"select * from AgencyAccountInfo Order By LastTime DESC";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<AgencyAccountInfo> SelectAll(int count)
        {
            // count is placed into LIMIT: 3 gives the three latest, 0 gives none, and a negative
            // value means no limit in SQLite.
            var sql = $"select * from AgencyAccountInfo Order By LastTime DESC LIMIT {count}";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        private List<AgencyAccountInfo> SelectAll(string query)
        {
            var returnList = new List<AgencyAccountInfo>();
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    var list = conn.Query(new TableMapping(typeof(AgencyAccountInfo)), query);
                    foreach (var obj in list)
                    {
                        var info = obj as AgencyAccountInfo;
                        returnList.Add(info);
                    }
                }
            }
            catch (Exception)
            {
                // Does not log. It returns the list collected so far, which is empty when Query
                // throws, so callers never receive null.
                return returnList;
            }

            return returnList;
        }
    }
}
