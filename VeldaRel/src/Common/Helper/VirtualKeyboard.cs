using System;
using System.Diagnostics;
using VeldaRel.Log;

namespace VeldaRel.Common.Helper
{
    /// <summary>
    /// 系统屏幕键盘
    /// </summary>
    public class VirtualKeyboard
    {
        private static VirtualKeyboard _keyboard;

        public static VirtualKeyboard Instance()
        {
            // Created on first use; later calls return the same instance.
            return _keyboard ?? (_keyboard = new VirtualKeyboard());
        }

        /// <summary>
        /// 打开系统屏幕键盘，失败时只记录日志
        /// </summary>
        public void TryRun()
        {
            try
            {
                // The shell finds osk.exe by name. If it fails to start, the error is only logged
                // and no keyboard appears.
                Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
