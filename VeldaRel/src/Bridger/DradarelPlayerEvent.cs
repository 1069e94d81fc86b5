using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Bridger
{
    public delegate Int32 StateChangedEventHanlde(DradarelPlayerState state);

    /// <summary>
    /// Native form of FileStateChangedEventHandle; the description is an ANSI pointer.
    /// </summary>
    public delegate Int32 InnerFileStateChangedEventHandle(DradarelPlayerFileState fileState, IntPtr description);

    /// <summary>
    /// flag 0: the play time moved; flag 1: the buffered time moved.
    /// </summary>
    public delegate Int32 PlayerTimerEventHanlde(Int32 flag);

    public delegate Int32 AutoStopEventHandle();

    /// <summary>
    /// Unlike the other event tables this one uses Pack = 4; field order must match native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct DradarelPlayerEvent
    {
        public StateChangedEventHanlde StateChangedCallback;

        public InnerFileStateChangedEventHandle FileStateChangedCallback;

        public PlayerTimerEventHanlde PlayerTimerCallback;

        public AutoStopEventHandle AutoStopCallback;

        public InvalidateRectEventHandle InvalidateRectCallback;
    }
}
