/*
 * Pairs the recorder's state and time callbacks in one packed struct. The state handler returns an
 * int to native code; the time handler returns nothing.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public delegate int RecorderStateChangedEventHandle(DradarelRecorderState state);

    /// <summary>
    /// time is the recorded length in milliseconds.
    /// </summary>
    public delegate void RecordTimeChangedEventHandle(int time);

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRecorderEvent
    {
        public RecorderStateChangedEventHandle RecorderStateChangedCallback;

        public RecordTimeChangedEventHandle RecordingTimeCallback;
    }
}
