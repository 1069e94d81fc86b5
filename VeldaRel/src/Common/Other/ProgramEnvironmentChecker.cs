/*
 * Checks that each required native library can be loaded, stopping at the first one that fails.
 * The name of that library is left in ErrorMessag for the caller to show.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;

namespace VeldaRel.Common.Other
{
    class ProgramEnvironmentChecker
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        /// <summary>
        /// This is cleared at the start of every Check and holds text only after Check returns
        /// false.
        /// </summary>
        public static string ErrorMessag;

        public static bool Check()
        {
            ErrorMessag = string.Empty;
            var dlls = new[]
            {
                "fc_course_downloader.dll",
                "fc_course_manager.dll",
                "fc_course_question.dll",
                "fc_player.dll",
                "fc_recorder.dll",
                "fc_voice.dll",
                "fc_downloader.dll",
                "fc_whiteboard.dll",
                "fc_baidu_video.dll",
                "fc_http_client.dll",
                "sqlite3.dll",
            };

            foreach (var dll in dlls)
            {
                // LoadLibrary returns IntPtr.Zero on failure. Handles from successful loads are
                // not freed, so those libraries stay loaded in the process afterwards.
                var hModule = LoadLibrary(dll);
                if (hModule == IntPtr.Zero)
                {
                    ErrorMessag = string.Format("加载{0}失败.", dll);
                    return false;
                }
            }
            return true;
        }
    }
}
