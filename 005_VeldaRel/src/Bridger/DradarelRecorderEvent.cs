using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Field order must match the native recorder callback table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRecorderEvent
    {
        public RecorderStateChangedEventHandle RecorderStateChangedCallback;

        public RecordTimeChangedEventHandle RecordingTimeCallback;
    }
}
