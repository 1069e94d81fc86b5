using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Common.Win32
{
    public class SystemNativeMethods
    {
        /// <summary>
        /// Gives the keyboard focus to a native window (the browser's window inside a WPF screen).
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
