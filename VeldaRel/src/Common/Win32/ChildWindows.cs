using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Common.Win32
{
    /// <summary>
    /// Turns the tablet pen gestures (press-and-hold, tap feedback, flicks) off for a native window
    /// and all its child windows, so pen input reaches the embedded browser as plain input.
    /// </summary>
    public class ChildWindows
    {
        private const string TabletPenServiceProperty = "MicrosoftTabletPenServiceProperty";

        /// <summary>
        /// TABLET_DISABLE_PRESSANDHOLD | TABLET_DISABLE_PENTAPFEEDBACK | TABLET_DISABLE_PENBARRELFEEDBACK | TABLET_DISABLE_FLICKS
        /// </summary>
        private static readonly IntPtr DisableFlags = new IntPtr(0x00010019);

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

        public static void CloseAllHwndTabletProperty(IntPtr hWnd)
        {
            SetProp(hWnd, TabletPenServiceProperty, DisableFlags);
            EnumChildWindows(hWnd, (child, lParam) => SetProp(child, TabletPenServiceProperty, DisableFlags), IntPtr.Zero);
        }
    }
}
