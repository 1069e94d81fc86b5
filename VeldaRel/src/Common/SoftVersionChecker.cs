using System;
using System.Reflection;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using System.Net.Http;

namespace VeldaRel.Common
{
    /// <summary>
    /// Holds the result of comparing the running program's version with a version model supplied
    /// from elsewhere.
    /// </summary>
    public class SoftVersionChecker
    {
        private bool _needUpdate;
        private bool _forceUpdate;

        private string _fileUrl;

        private bool _checked;

        private string _description;

        /// <summary>
        /// 需要升级
        /// </summary>
        public bool NeedUpdate
        {
            get
            {
                return _needUpdate;
            }
        }

        /// <summary>
        /// 强制升级
        /// </summary>
        public bool ForceUpdate
        {
            get
            {
                return _forceUpdate;
            }
        }

        /// <summary>
        /// 下载的文件Url
        /// </summary>
        public string FileUrl
        {
            get
            {
                return _fileUrl;
            }
        }

        /// <summary>
        /// 是否已经检查过的版本
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }
        }

        /// <summary>
        /// 版本说明
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// 设置软件自动更新模型信息
        /// </summary>
        /// <param name="model"></param>
        public void SetSoftVersionInfo(SoftwareVersionModel model)
        {
            try
            {
                _fileUrl = model.Url;
                string tempStr = Assembly.GetEntryAssembly().GetName().Version.ToString();
                Version currentVersion = new Version(tempStr);
                Version minVersion = new Version(model.MinVersion);
                Version toVersion = new Version(model.Version);
                this._checked = true;

                // Computed separately from NeedUpdate; nothing here makes one imply the other.
                _forceUpdate = minVersion > currentVersion;
                _description = model.Description;
                _needUpdate = toVersion > currentVersion;  //云端的版本号大于本地的版本号时，更新

            }
            catch (Exception)
            {
                // Any failure clears every field, for example a null or malformed version string
                // or no entry assembly. Checked being false therefore means the other values carry
                // nothing.
                this._needUpdate = false;
                this._forceUpdate = false;
                this._checked = false;
                this._fileUrl = string.Empty;
                this._description = string.Empty;
            }
        }
    }
}
