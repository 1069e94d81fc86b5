using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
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
