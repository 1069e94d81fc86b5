/*
 * Opens a URL outside the application by trying three launch routes in order, the program
 * registered for http links, the Internet Explorer command from the registry, then a shell launch
 * of the URL, stopping at the first that succeeds. A lock check through FunConst can stop the
 * attempt before any route runs. UseWebBrowser separately tests whether the WinForms WebBrowser
 * control reports version 9 or higher.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using Microsoft.Win32;

namespace VeldaRel.Common.Other
{
    internal class Browser
    {
        public static bool OpenLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;

            // While locked, nothing is started: a centred toast shows for 2000 ms and true is
            // still returned, so callers see the link as handled.
            if (FunConst.Islocked())
            {
                Toaster.Toast("当前处于被监控状态，不能打开浏览器。", null, false, 0, 0,
                    System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                return true;
            }

            if (OpenLinkByDefaultBrowser(url)) return true;
            if (OpenLinkByIe(url)) return true;
            try
            {
                // Last route passes the URL as the process file name; any exception from Start
                // yields false.
                var proc = new Process { StartInfo = { FileName = url } };
                proc.Start();
            }
            catch (System.Exception ex)
            {
                return false;
            }
            return true;
        }

        private static bool OpenLinkByDefaultBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;

            var path = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false);
            if (path == null) return false;//如果没有关联浏览器
            string result = path.GetValue("").ToString();
            // 获取浏览器路径
            if (result.Contains("\""))
            {
                // Turns a quoted command such as "C:\B\b.exe" -- "%1" into C:\B\b.exe by dropping
                // the opening quote and cutting at the next one; an unquoted value is used whole
                // and passes File.Exists only if it is exactly a file path.
                result = result.TrimStart('\"');
                result = result.Substring(0, result.IndexOf('\"'));
            }
            path.Close();

            if (!File.Exists(result)) return false;
            try
            {
                // Quotes inside the URL become %22 so the URL stays one quoted argument.
                Process.Start(result, "\"" + url.Replace("\"", "%22") + "\"");
            }
            catch (System.Exception ex)
            {
                return false;
            }
            return true;
        }

        private static bool OpenLinkByIe(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            // Same parsing and launch as OpenLinkByDefaultBrowser, read from the IE.HTTP class key
            // instead.
            var path = Registry.ClassesRoot.OpenSubKey(@"IE.HTTP\shell\open\command", false);
            if (path == null) return false;//如果没有关联浏览器
            string result = path.GetValue("").ToString();
            // 获取IE路径
            if (result.Contains("\""))
            {
                result = result.TrimStart('\"');
                result = result.Substring(0, result.IndexOf('\"'));
            }
            path.Close();

            if (!File.Exists(result)) return false;
            try
            {
                Process.Start(result, "\"" + url.Replace("\"", "%22") + "\"");
            }
            catch (System.Exception ex)
            {
                return false;
            }
            return true;
        }

        public static bool UseWebBrowser()
        {
            try
            {
                using (var webBrowser = new System.Windows.Forms.WebBrowser())
                {
                    var version = webBrowser.Version;
                    var baseVersion = new System.Version("9.0.0.0");
                    return version >= baseVersion;
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
    }
}
