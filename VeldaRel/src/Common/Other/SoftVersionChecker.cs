/*
 * Holds the result of comparing the running program's version with version data from a
 * SoftwareVersionModel. One shared instance is created lazily through Instance, filled by
 * SetSoftVersionInfo and read back through its getters.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Log;

namespace VeldaRel.Common.Other
{
    public class SoftVersionChecker
    {
        private static SoftVersionChecker _checker;

        public static SoftVersionChecker Instance()
        {
            return _checker ?? (_checker = new SoftVersionChecker());
        }

        private bool _needUpdate;
        private bool _forceUpdate;
        private string _fileUrl;
        private bool _checked;
        private string _description;

        public bool NeedUpdate
        {
            get { return _needUpdate; }
        }

        public bool ForceUpdate
        {
            get { return _forceUpdate; }
        }

        public string FileUrl
        {
            get { return _fileUrl; }
        }

        public bool Checked
        {
            get { return _checked; }
        }

        public string Description
        {
            get { return _description; } 
        }

        public void SetSoftVersionInfo(SoftwareVersionModel model)
        {
            try
            {
                _fileUrl = model.Url;

                string localVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                Version iVersionLocal = new Version(localVersion);
                Version iVersionCloudMin = new Version(model.MinVersion);
                Version iVersionCloud = new Version(model.Version);

                _checked = true;
                _forceUpdate = iVersionCloudMin > iVersionLocal;
                _description = model.Description;

                bool bLargeVersion = iVersionCloud > iVersionLocal;
                _needUpdate = bLargeVersion;
            }
            catch (Exception)
            {
                _needUpdate = false;
                _forceUpdate = false;
                _fileUrl = string.Empty;
                _checked = false;
                _description = string.Empty;
            }
        }
    }
}
