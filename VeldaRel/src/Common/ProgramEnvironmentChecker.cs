using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Common
{
    /// <summary>
    /// Probes, in a fixed order, that each native library the program depends on can be loaded. It
    /// stops at the first one that fails.
    /// </summary>
    internal class ProgramEnvironmentChecker
    {
        /// <summary>
        /// Empty after a successful Check, otherwise the message for the first library that failed.
        /// Cleared at the start of every Check.
        /// </summary>
        public static string ErrorMessag;

        /// <summary>
        /// Declared without SetLastError, so the Win32 error code for a failed load is not kept for
        /// the caller.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        /// <summary>
        /// Returns true only if all eleven libraries, ending with sqlite3.dll, load. LoadLibrary
        /// also fails when a library's own dependencies cannot be resolved, so the reported name
        /// can be the library that needs a missing file rather than that file itself.
        /// </summary>
        public static bool Check()
        {
            bool ret = false;
            ErrorMessag = string.Empty;
            // Plain file names use the default DLL search order, which starts with the application
            // directory.
            IntPtr hModule = LoadLibrary("fc_course_downloader.dll");
            if (hModule == IntPtr.Zero)
            {
                ErrorMessag = "加载fc_course_downloader.dll失败.";
            }
            else
            {
                hModule = LoadLibrary("fc_course_manager.dll");
                if (hModule == IntPtr.Zero)
                {
                    ErrorMessag = "加载fc_course_manager.dll失败.";
                }
                else
                {
                    FreeLibrary(hModule);
                    hModule = LoadLibrary("fc_course_question.dll");
                    if (hModule == IntPtr.Zero)
                    {
                        ErrorMessag = "加载fc_course_question.dll失败.";
                    }
                    else
                    {
                        hModule = LoadLibrary("fc_player.dll");
                        if (hModule == IntPtr.Zero)
                        {
                            ErrorMessag = "加载fc_player.dll失败.";
                        }
                        else
                        {
                            hModule = LoadLibrary("fc_recorder.dll");
                            if (hModule == IntPtr.Zero)
                            {
                                ErrorMessag = "加载fc_recorder.dll失败.";
                            }
                            else
                            {
                                hModule = LoadLibrary("fc_voice.dll");
                                if (hModule == IntPtr.Zero)
                                {
                                    ErrorMessag = "加载fc_voice.dll失败.";
                                }
                                else
                                {
                                    hModule = LoadLibrary("fc_downloader.dll");
                                    if (hModule == IntPtr.Zero)
                                    {
                                        ErrorMessag = "加载fc_downloader.dll失败.";
                                    }
                                    else
                                    {
                                        hModule = LoadLibrary("fc_whiteboard.dll");
                                        if (hModule == IntPtr.Zero)
                                        {
                                            ErrorMessag = "加载fc_whiteboard.dll失败.";
                                        }
                                        else
                                        {
                                            hModule = LoadLibrary("fc_baidu_video.dll");
                                            if (hModule == IntPtr.Zero)
                                            {
                                                ErrorMessag = "加载fc_baidu_video.dll失败.";
                                            }
                                            else
                                            {
                                                hModule = LoadLibrary("fc_http_client.dll");
                                                if (hModule == IntPtr.Zero)
                                                {
                                                    ErrorMessag = "加载fc_http_client.dll失败.";
                                                }
                                                else
                                                {
                                                    hModule = LoadLibrary("sqlite3.dll");
                                                    if (hModule == IntPtr.Zero)
                                                    {
                                                        ErrorMessag = "加载sqlite3.dll失败.";
                                                    }
                                                    else
                                                    {
                                                        // Reached only when every load above returned a
                                                        // non-zero handle.
                                                        ret = true;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
