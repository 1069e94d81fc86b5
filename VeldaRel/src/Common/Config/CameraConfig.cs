/*
 * Keeps the selected camera index in the [Photo] section of User.ini. It is read once when the
 * shared instance is created and written back by SaveConfigInfo.
 */
using System;
using VeldaRel.Common.Win32;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Common.Config
{
    internal class CameraConfig
    {
        /// <summary>
        /// 配置文件类
        /// </summary>
        #region 属性及变量

        /// <summary>
        /// 配置信息
        /// </summary>
        private static CameraConfig _infos;

        /// <summary>
        /// 返回配置信息的实例
        /// </summary>
        /// <returns></returns>
        public static CameraConfig Instance()
        {
            // Lazily created on first call and shared afterwards.
            return _infos ?? (_infos = new CameraConfig());
        }

        //ini文件
        private readonly IniFile _iniFile = new IniFile(SitePathConst.AppDataPath + "User.ini");

        public int CameraIndex { get; set; }
        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public CameraConfig()
        {
            ReadConfigInfo();
        }

        private void ReadConfigInfo()
        {
            // A missing key gives 0. The read is outside any try, so a non-numeric value throws
            // out of the constructor and therefore out of Instance().
            CameraIndex = Convert.ToInt32( _iniFile.IniReadValue("Photo", "CameraIndex", "0"));
        }

        public void SaveConfigInfo()
        {
            try
            {
                // Write errors are logged rather than thrown.
                _iniFile.IniWriteValue("Photo", "CameraIndex", Convert.ToString(CameraIndex));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #endregion
    }
}
