/*
 * Stores user accounts, as UserInfo rows with Account, Password and LastTime, in the shared local
 * SQLite file through sqlite-net. Instance() creates the shared object on first use, and its
 * constructor makes the folder and the table. Insert is an upsert keyed on the Account string: a
 * known account only gets a new Password and LastTime, through Updata. GetLastOne and the
 * SelectAll overloads order by LastTime descending. Every method opens its own connection and logs
 * and swallows exceptions, returning null, an empty list or nothing.
 */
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
    /// 本地化用户账户数据库
    /// </summary>
    public class UserAccountDatabase
    {
        /// <summary>
        /// 全局注册仓库类
        /// </summary>
        private static UserAccountDatabase _database;

        /// <summary>
        /// 单例实例化
        /// </summary>
        public static UserAccountDatabase Instance()
        {
            // Constructs and caches the object on the first call, which runs Create; later calls
            // get the same object. The constructor is public, so direct new calls give separate
            // objects.
            var dbInstance = _database ?? (_database = new UserAccountDatabase());
            
            return dbInstance;
        }

        /// <summary>
        /// 数据库
        /// </summary>
        private string _file = SitePathConst.DatabaseFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        public UserAccountDatabase()
        {
            // Passes the field's own value, so the path Create receives is the one from
            // SitePathConst.
            Create(_file);
        }

        /// <summary>
        /// create table
        /// </summary>
        private void Create(string file)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(file))
                {
                    return;
                }

                // From the constructor, _file already holds this value. The assignment runs only
                // for a non-blank path.
                _file = file;
                // Keeps everything up to and including the last backslash, so D:\app\data.db gives
                // D:\app\. With no backslash the result is empty, CreateDirectory throws, and the
                // catch logs it without creating the table.
                var path = file.Substring(0, file.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The false argument is sqlite-net's storeDateTimeAsTicks flag; all connections
                // here pass it, so LastTime is handled the same way on write and read.
                using (var conn = new SQLiteConnection(file, false))
                {
                    // Creates the UserInfo table if missing and keeps existing rows, so repeated
                    // construction leaves the data in place.
                    conn.CreateTable<UserInfo>();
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
        public void Insert(UserInfo info)
        {
            try
            {
                // Matches on the Account string, so one account has at most one row as long as all
                // writes go through Insert.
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
                    // key for Update. Other values in info are dropped for a known account.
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
        public void Delete(string account)
        {
            try
            {
                // An unknown account yields null here, which is handed to Delete; any exception is
                // logged.
                var info = this.Select(account);
                using (var conn = new SQLiteConnection(_file,false))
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
                // Select(int) matches the Id column.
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
        public UserInfo Select(string account)
        {
            try
            {
                UserInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The ? placeholder binds account as a parameter; sqlite-net names the table
                    // after the class by default.
                    var sql = "Select * from UserInfo where Account=?";
                    var list = conn.Query(new TableMapping(typeof(UserInfo)), sql, account);
                    // Only the first match is returned; null covers both no match and a failed
                    // query.
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as UserInfo;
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
        public UserInfo Select(int id)
        {
            try
            {
                UserInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The int is placed in the SQL text; for example, 12 gives "where Id=12".
                    var sql = $"Select * from UserInfo where Id={id}";
                    var list = conn.Query(new TableMapping(typeof(UserInfo)), sql);
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as UserInfo;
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
        public void Updata(UserInfo info)
        {
            try
            {
                // sqlite-net's Update finds the row by UserInfo's primary key, so info should be
                // an object read from the table.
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
        public UserInfo GetLastOne()
        {
            // "LIMIT 1" after interpolation: returns the row with the latest LastTime, or null.
            var sql = $"select * from UserInfo Order By LastTime DESC LIMIT {1}";
            UserInfo info = null;
            try
            {
                using (var conn = new SQLiteConnection(_file,false))
                {
                    var list = conn.Query(new TableMapping(typeof(UserInfo)), sql);
                    // Takes the first element and breaks. info stays null if the table is empty or
                    // the query fails.
                    foreach (var obj in list)
                    {
                        info = obj as UserInfo;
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
        public List<UserInfo> SelectAll()
        {
            var sql = $"select * from UserInfo Order By LastTime DESC";
            var list= SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<UserInfo> SelectAll(int count)
        {
            // count goes into LIMIT: 5 gives the five most recent accounts, 0 gives none, and a
            // negative number means no limit in SQLite.
            var sql = $"select * from UserInfo Order By LastTime DESC LIMIT {count}";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        private List<UserInfo> SelectAll(string query)
        {
            var returnList=new List<UserInfo>();
            try
            {
                using (var conn = new SQLiteConnection(_file,false))
                {
                    var list = conn.Query(new TableMapping(typeof(UserInfo)), query);
                    returnList.AddRange(list.Select(mem=>mem as UserInfo));
                }
            }
            catch (Exception)
            {
                // This catch does not log. It returns the partly built list, empty if Query threw,
                // so callers never get null.
                return returnList;
            }

            return returnList;
        }
    }
}
