/*
 * Win32 interop types: a sequential struct with the COPYDATASTRUCT layout used by WM_COPYDATA, and
 * the ShowWindow command values.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Common.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public Int32 cbData;

        /// <summary>
        /// Marshalled as a pointer to an ANSI string. cbData is a separate field, so the byte count
        /// is not taken from this string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String lpData;
    }

    /// <summary>
    /// Several names share one value: SW_NORMAL and SW_SHOWNORMAL are both 1, SW_MAXIMIZE and
    /// SW_SHOWMAXIMIZED are both 3, and SW_MAX equals the highest value, 11.
    /// </summary>
    public enum SWM
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_NORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_MAXIMIZE = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11,
        SW_MAX = 11
    }
}
