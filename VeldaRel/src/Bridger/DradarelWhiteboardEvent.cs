/*
 * Ten whiteboard callbacks in one packed struct. Native code reaches each one by its field
 * position, so the order must match the native side, and each assigned delegate must stay
 * referenced while it can be called.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelWhiteboardEvent
    {
        public WhiteboardModeChangedEventHandle WhiteboardModeChangedCallback;

        public EditModeChangedEventHandle EditModeChangedCallback;

        public GetRecordTimeEventHandle GetRecordTimeCallback;

        public CanUndoChangedEventHandle CanUndoChangedCallback;

        public CanRedoChangedEventHandle CanRedoChangedCallback;

        public PageIndexChangedEventHandle PageIndexChangedCallback;

        public PageCountChangedEventHandle PageCountChangedCallback;

        public ScreenOffsetChangedEventHandle ScreenOffsetChangedCallback;

        public ScreenCountChangedEventHandle ScreenCountChangedCallback;

        /// <summary>
        /// Uses the same delegate type as InvalidateRectCallback in DradarelPlayerEvent.
        /// </summary>
        public InvalidateRectEventHandle InvalidateRectCallback;
    }
}
