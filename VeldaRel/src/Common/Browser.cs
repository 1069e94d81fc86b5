using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace VeldaRel.Common
{
    /// <summary>
    /// 启动浏览器。
    /// </summary>
    class Browser
    {
        public static bool OpenLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            //被监控的时候，不能打开浏览器
            if(FunConst.Islocked())
            {
                Toaster.Toast("当前处于被监控状态，不能打开浏览器。", null, false, 0d, 0d, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                // Returns true even though no browser starts, so callers treat the request as
                // handled rather than failed.
                return true;
            }

            //优先使用默认浏览器打开链接
            if (OpenLinkByDefaultBrowser(url))
                return true;

            //其次使用ie打开链接
            if (OpenLinkByIe(url))
                return true;

            //最后才使用Process
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = url;
                proc.Start();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static bool OpenLinkByDefaultBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command", false);
            if (null == regKey)
                return false;

            // The default value holds a command line. When the executable path is quoted, as in
            // "C:\x\b.exe" "%1", trimming the leading quote and cutting at the next quote leaves
            // C:\x\b.exe. An unquoted value is kept whole, so any arguments in it make the
            // File.Exists check below fail.
            string pathValue = regKey.GetValue("").ToString();
            if (pathValue.Contains("\""))
            {
                pathValue = pathValue.TrimStart(new[] { '"' });
                pathValue = pathValue.Substring(0, pathValue.IndexOf('"'));
            }
            regKey.Close();

            // A missing executable returns false so that OpenLink falls through to the next
            // method.
            if (!File.Exists(pathValue))
                return false;

            try
            {
                Process.Start(pathValue, url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static bool OpenLinkByIe(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("IE.HTTP\\shell\\open\\command", false);
            if (null == regKey)
                return false;

            // Parses the command line the same way as the default-browser lookup.
            string pathValue = regKey.GetValue("").ToString();
            if (pathValue.Contains("\""))
            {
                pathValue = pathValue.TrimStart(new[] { '"' });
                pathValue = pathValue.Substring(0, pathValue.IndexOf('"'));
            }
            regKey.Close();

            if (!File.Exists(pathValue))
                return false;

            try
            {
                Process.Start(pathValue, url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool UseWebBrowser()
        {
            try
            {
                // Any exception while creating or querying the control makes the result false.
                using (var browser = new System.Windows.Forms.WebBrowser())
                {
                    System.Version version = browser.Version;
                    Version defaultVersion = new Version("9.0.0.0");
                    bool result = version >= defaultVersion;
                    return result;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
