/*
 * Remembers agency codes with a name and last-used time in the shared local SQLite file, through
 * sqlite-net. Instance() creates one shared object on first use, and its constructor makes the
 * folder and the AgencyCodeInfo table. Every method opens and disposes its own connection on that
 * path. Insert is an upsert keyed on Code: an existing row only has its Name and LastTime
 * replaced. GetLastOne and the SelectAll overloads sort by LastTime, newest first. Errors are
 * logged and surface as null, an empty list or no effect.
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
    /// Repository for AgencyCodeInfo rows. Each public method catches its own exceptions instead of
    /// passing them to callers.
    /// </summary>
    public class AgencyCodeDatabase
    {
        /// <summary>
        /// 全局注册仓库类
        /// </summary>
        private static AgencyCodeDatabase _database;

        /// <summary>
        /// 单例实例化
        /// </summary>
        public static AgencyCodeDatabase Instance()
        {
            // Builds and caches the object on the first call, which runs Create; later calls
            // return it. The public constructor still allows separate objects on the same file.
            var dbInstance = _database ?? (_database = new AgencyCodeDatabase());

            return dbInstance;
        }

        /// <summary>
        /// 数据库地址
        /// </summary>
        private string _file = SitePathConst.DatabaseFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AgencyCodeDatabase()
        {
            // Creates the table before any query can run against it.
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

                // Cuts the path after its last backslash, so D:\app\data.db gives D:\app\. With no
                // backslash the result is empty, CreateDirectory throws, and the table is not
                // created; the catch logs it.
                var path = _file.Substring(0, _file.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Every connection here passes false for sqlite-net's storeDateTimeAsTicks flag,
                // so LastTime values are stored and read in the same form.
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // Creates the table if it is missing and keeps existing rows, so repeated
                    // construction is harmless to the data.
                    conn.CreateTable<AgencyCodeInfo>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);                
            }
        }

        /// <summary>
        /// insert::
        /// 如果已存在则更改名称否则插入一条新纪录
        /// </summary>
        public void Insert(AgencyCodeInfo info)
        {
            try
            {
                // Matches on the Code string; an existing code is updated, not duplicated.
                var infoOld = this.Select(info.Code);
                if (infoOld == null)
                {
                    using (var conn = new SQLiteConnection(_file, false))
                    {
                        conn.Insert(info);
                    }
                }
                else
                {
                    // Only Name and LastTime change. The stored Id is kept so that Update can find
                    // the row, and the caller's info is not given that Id.
                    infoOld.Name = info.Name;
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
                // When the code is unknown, info is null and goes to Delete as is; any exception
                // is logged.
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
                // Select(int) matches the Id primary key.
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
        public AgencyCodeInfo Select(string code)
        {
            try
            {
                AgencyCodeInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The ? placeholder binds code as a parameter; the table name follows
                    // sqlite-net's default of the class name.
                    var sql = "Select * from AgencyCodeInfo where Code=?";
                    var list = conn.Query(new TableMapping(typeof(AgencyCodeInfo)), sql, code);
                    // Only the first matching row is used. Null means either no match or a failed
                    // query.
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AgencyCodeInfo;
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
        public AgencyCodeInfo Select(int id)
        {
            try
            {
                AgencyCodeInfo row = null;
                using (var conn = new SQLiteConnection(_file, false))
                {
                    // The int goes into the SQL text directly; for example, 3 gives "where Id=3".
                    var sql = $"Select * from AgencyCodeInfo where Id={id}";
                    var list = conn.Query(new TableMapping(typeof(AgencyCodeInfo)), sql);
                    if (list != null && list.Count > 0)
                    {
                        row = list[0] as AgencyCodeInfo;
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
        public void Updata(AgencyCodeInfo info)
        {
            try
            {
                // Update locates the row by the primary key Id, so info must carry a stored row's
                // Id.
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
        public AgencyCodeInfo GetLastOne()
        {
            // The constant becomes "LIMIT 1", so at most the row with the latest LastTime comes
            // back.
            var sql = $"select * from AgencyCodeInfo Order By LastTime DESC LIMIT {1}";
            AgencyCodeInfo info = null;
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    var list = conn.Query(new TableMapping(typeof(AgencyCodeInfo)), sql);
                    // Keeps the first element and stops. The result is null for an empty table or
                    // a failed query.
                    foreach (var obj in list)
                    {
                        info = obj as AgencyCodeInfo;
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
        public List<AgencyCodeInfo> SelectAll()
        {
            var sql = $"select * from AgencyCodeInfo Order By LastTime DESC";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        public List<AgencyCodeInfo> SelectAll(int count)
        {
            // count is written into LIMIT: 10 gives the ten latest codes, 0 gives none, and SQLite
            // reads a negative limit as no limit.
            var sql = $"select * from AgencyCodeInfo Order By LastTime DESC LIMIT {count}";
            var list = SelectAll(sql);
            return list;
        }

        /// <summary>
        /// 排序查询
        /// </summary>
        private List<AgencyCodeInfo> SelectAll(string query)
        {
            var returnList = new List<AgencyCodeInfo>();
            try
            {
                using (var conn = new SQLiteConnection(_file, false))
                {
                    var list = conn.Query(new TableMapping(typeof(AgencyCodeInfo)), query);
                    returnList.AddRange(list.Select(mem => mem as AgencyCodeInfo));
                }
            }
            catch (Exception)
            {
                // No logging here. It returns the list as filled so far, empty if Query threw, so
                // the caller always gets a list.
                return returnList;
            }

            return returnList;
        }
    }
}
