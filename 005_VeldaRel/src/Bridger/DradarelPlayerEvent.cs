using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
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
