/*
 * Holds the cache server setting from the [net] section of User.ini in the application data folder
 * and hands it to the native kernel. A lazily created shared instance reads both values once in
 * its constructor. SaveCacheServerInfo updates the properties and the file together. Set passes
 * the current values to DradarelKernel.SetCacheServerAddress, so the kernel sees a change only
 * after Set is called.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Win32;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Common.Config
{
    /// <summary>
    /// 配置文件类
    /// </summary>
    internal class CacheServerConfig
    {
        #region 属性及变量

        /// <summary>
        /// 配置信息
        /// </summary>
        private static CacheServerConfig _infos;

        /// <summary>
        /// 返回配置信息的实例
        /// </summary>
        /// <returns></returns>
        public static CacheServerConfig Instance()
        {
            // Created on first call; later calls return the same instance, so the values are those
            // read from the file at first use unless changed through this object.
            return _infos ?? (_infos = new CacheServerConfig());
        }

        //ini文件
        private readonly IniFile _iniFile = new IniFile(SitePathConst.AppDataPath + "User.ini");

        /// <summary>
        /// 是否使用缓存服务器
        /// </summary>
        public bool Use { get; set; }

        /// <summary>
        /// 缓存服务器地址
        /// </summary>
        public string Server { get; set; }
        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public CacheServerConfig()
        {
            ReadConfigInfo();
        }

        #endregion

        #region 方法

        public void Set()
        {
            // Sends the values currently in memory, whether they were read from the file or set
            // since.
            DradarelKernel.SetCacheServerAddress(Use,Server);
        }
        /// <summary>
        /// 读取软件配置信息
        /// </summary>
        private void ReadConfigInfo()
        {
            try
            {
                // A missing key falls back to "false". A value Convert.ToBoolean cannot parse
                // throws; the exception is logged, Use stays false, and Server stays null because
                // it is read afterwards.
                Use = Convert.ToBoolean(_iniFile.IniReadValue("net", "UseCacheServer", "false")); 
                Server = _iniFile.IniReadValue("net", "CacheServer", "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 保存用户配置信息
        /// </summary>
        public void SaveCacheServerInfo(bool use,string serverIp)
        {
            try
            {
                Use = use;
                Server = serverIp;
                // The boolean is written as "True" or "False", which Convert.ToBoolean reads back
                // on the next start.
                _iniFile.IniWriteValue("net", "UseCacheServer", Convert.ToString(Use));
                _iniFile.IniWriteValue("net", "CacheServer", Server);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion
    }
}
