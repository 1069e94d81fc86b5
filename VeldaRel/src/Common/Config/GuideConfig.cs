/*
 * Stores the skip-guide flag in Config\config.ini under the application's base directory, separate
 * from the per-user User.ini. The lazily created shared instance loads it once, and
 * SaveSkipGuideInfo writes the current value back.
 */
using System;
using System.Windows;
using VeldaRel.Common.Win32;
using VeldaRel.Log;

namespace VeldaRel.Common.Config
{
    /// <summary>
    /// 配置文件类
    /// </summary>
    internal class GuideConfig
    {
        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public GuideConfig()
        {
            ReadConfigInfo();
        }

        #endregion

        #region 属性及变量

        //ini文件
        private readonly IniFile _configFile =
            new IniFile(AppDomain.CurrentDomain.BaseDirectory + "Config\\config.ini");

        /// <summary>
        /// 配置信息
        /// </summary>
        private static GuideConfig _infos;

        /// <summary>
        /// 返回配置信息的实例
        /// </summary>
        /// <returns></returns>
        public static GuideConfig Instance()
        {
            return _infos ?? (_infos = new GuideConfig());
        }

        public bool SkipGuide { get; set; }
        #endregion

        /// <summary>
        /// 读取软件配置信息
        /// </summary>
        private void ReadConfigInfo()
        {
            try
            {
                // A missing key means false; an unparsable value is logged and the flag stays
                // false.
                SkipGuide = Convert.ToBoolean(_configFile.IniReadValue("manual", "SkipGuide", "false"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public void SaveSkipGuideInfo()
        {
            // There is no try/catch here, so write errors reach the caller.
            _configFile.IniWriteValue("manual", "SkipGuide", Convert.ToString(SkipGuide));
        }
    }
}
