using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Field order and Pack = 1 must match the native callback table; keep delegates referenced so
    /// the collector never frees them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelCourseMangerEvent
    {
        public CourseAppendedEventHandle CourseAppendedCallback;

        public CourseRemovedEventHandle CourseRemovedCallback;

        public AllCourseRemovedEventHandle AllCourseRemovedCallback;

        public SequenceChangedEventHandle SequenceChangedCallback;
    }
}
