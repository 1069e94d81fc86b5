/*
 * Declares the int-returning callbacks that native in-class teacher code invokes, and groups one
 * of each into a sequential, Pack = 1 table; text and objects arrive as IntPtr, and the first
 * argument of each callback is the teacher object pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public delegate int NetworkStateChangedEventHandle(IntPtr inclassTeacher, DradarelNetworkState state, int code, IntPtr errorDescription);

    public delegate int InClassStartActivityEventHandle(IntPtr inclassTeacher, int flag, IntPtr errorDescription);

    /// <summary>
    /// MarshalAs I1 passes online as a one-byte boolean rather than the default four-byte Win32
    /// BOOL.
    /// </summary>
    public delegate int StudentStateChangedEventHandle(IntPtr inclassTeacher, IntPtr student, [MarshalAs(UnmanagedType.I1)] bool online, int code, IntPtr errorDescription);

    public delegate int InClassSubActivityUpdatedEventHandle(IntPtr inclassTeacher, IntPtr activityGuid, IntPtr subactivityGuid);

    /// <summary>
    /// Field order must match the native teacher callback table; reordering would route events to
    /// the wrong handler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInClassTeacherEvent
    {
        public NetworkStateChangedEventHandle NetworkStateChangedCallback;

        public InClassStartActivityEventHandle InClassStartActivityCallback;

        public StudentStateChangedEventHandle StudentStateChangedCallback;

        public InClassSubActivityUpdatedEventHandle InClassSubActivityUpdatedCallback;
    }
}
