/*
 * Keeps one saved stage, grade and subject choice per account in a local SQLite file, using the
 * sqlite-net library. The first Instance() call builds the shared object, and its constructor
 * creates the folder and the AccountWkCategoryInfo table. Every later method opens and closes its
 * own connection on the same path. Insert behaves as an upsert keyed on AccountId: it calls Select
 * first, then either inserts or calls Updata. Both Delete overloads also find their row through
 * Select. Failures are logged and swallowed, so callers see null, an empty list or no effect
 * instead of an exception.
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
    /// Repository for AccountWkCategoryInfo rows. Every public method catches its own exceptions,
    /// so a missing or broken database file shows up only as null results, empty lists or log
    /// entries.
    /// </summary>
    public class AccountWkCategoryDatabase
    {
        /// <summary>
        /// 全局注册仓库类
        /// </summary>
        private static AccountWkCategoryDatabase _database;

        /// <summary>
        /// 单例实例化
        /// </summary>
        public static AccountWkCategoryDatabase Instance()
        {
            // The first call constructs and caches the object, which runs Create; later calls
            // return the cached one. The constructor is public, so code that calls new directly
            // gets a separate object on the same file.
            var dbInstance = _database ?? (_database = new AccountWkCategoryDatabase());

            return dbInstance;
        }

        /// <summary>
        /// 数据库地址
        /// </summary>
        private readonly string _file = SitePathConst.DatabaseFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AccountWkCategoryDatabase()
        {
            // Creates the table before any query can reach it.
            Create();
        }

        /// <summary>
        /// create table
        /// </summary>
        private void Create()
        {
            try
            {
                // With a blank path nothing is created here.
                if (string.IsNullOrWhiteSpace(_file))
                {
                    return;
                }

                // Keeps everything up to and including the last backslash, so D:\app\data.db gives
                // D:\app\. With no backslash, LastIndexOf returns -1 and the result is an empty
                // string. CreateDirectory then throws on it, and the catch logs the error, so the
                // table is not created.
                var path = _file.Substring(0, _file.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                using (var conn = new SQLiteConnection(_file, false))
                {
                    // CreateTable creates the table when it is missing and otherwise keeps the
                    // existing rows, so it can run on every construction.
                    conn.CreateTable<AccountWkCategoryInfo>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);                
            }
        }

        /// <summary>
        /// insert::
        /// 如果已存在则更新分类否则插入一条新纪录
        /// </summary>
        public void Insert(AccountWkCategoryInfo info)
        {
            try
            {
                // AccountId is an int, so this binds to Select(int), which matches on AccountId
                // rather than on the Id key.
                var infoOld = this.Select(info.AccountId);
                if (infoOld == null)
                {
                    using (var conn = new SQLiteConnection(_file, false))
                    {
                        conn.Insert(info);
                    }
                }
                else
                {
                    // Only the three category fields are copied. infoOld keeps its stored Id,
                    // which Update needs to find the row. On this path the incoming info keeps
                    // whatever Id it had.
                    infoOld.SubjectId = info.SubjectId;
                    infoOld.GradeId = info.GradeId;
                    infoOld.StageId = info.StageId;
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
                // If no row matches, info is null and is passed to Delete as is; any exception
                // from that is caught and logged.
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
                // Select(int) filters on AccountId, so the argument is matched against AccountId,
                // not against the Id primary key.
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
        public AccountWkCategoryInfo Select(string account)
        {
            try
            {
                AccountWkCategoryInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The table name equals the class name, as sqlite-net maps it by default; the
                    // ? placeholder binds account as a query parameter.
                    var sql = "Select * from AccountWkCategoryInfo where AccountId=?";
                    var list = conn.Query(new TableMapping(typeof(AccountWkCategoryInfo)), sql, account);
                    // If several rows share an AccountId, only the first row returned is used; the
                    // query has no ORDER BY, so which row that is is not fixed.
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AccountWkCategoryInfo;
                    }
                }

                return row;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                // A failed query and a missing row both return null, so callers cannot tell them
                // apart.
                return null;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public AccountWkCategoryInfo Select(int accountId)
        {
            try
            {
                AccountWkCategoryInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The int is written straight into the SQL text; for example, 42 gives "where
                    // AccountId=42".
                    var sql = $"Select * from AccountWkCategoryInfo where AccountId={accountId}";
                    var list = conn.Query(new TableMapping(typeof(AccountWkCategoryInfo)), sql);
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AccountWkCategoryInfo;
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
        public void Updata(AccountWkCategoryInfo info)
        {
            try
            {
                // sqlite-net's Update finds the row by the primary key Id, so info must carry the
                // Id of a stored row; with any other Id no row is changed.
                using (var conn = new SQLiteConnection(_file, false))
                { conn.Update(info); }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<AccountWkCategoryInfo> SelectAll()
        {
            // Newest rows come first, ordered by the auto-increment Id.
            var sql = $"select * from AccountWkCategoryInfo Order By Id DESC";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<AccountWkCategoryInfo> SelectAll(int count)
        {
            // count goes straight into LIMIT: 5 gives at most the five newest rows, 0 gives none,
            // and SQLite treats a negative limit as no limit.
            var sql = $"select * from AccountWkCategoryInfo Order By Id DESC LIMIT {count}";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        private List<AccountWkCategoryInfo> SelectAll(string query)
        {
            var returnList = new List<AccountWkCategoryInfo>();
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    var list = conn.Query(new TableMapping(typeof(AccountWkCategoryInfo)), query);
                    returnList.AddRange(list.Select(mem => mem as AccountWkCategoryInfo));
                }
            }
            catch (Exception)
            {
                // Unlike the other methods, this catch does not log. It returns the list built so
                // far, which stays empty when Query throws, so callers never get null.
                return returnList;
            }

            return returnList;
        }
    }

    /// <summary>
    /// 本地化账户微课分类信息
    /// </summary>
    public class AccountWkCategoryInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// 用户账户
        /// </summary>
        public int AccountId { get; set; }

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
