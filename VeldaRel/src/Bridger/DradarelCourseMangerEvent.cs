/*
 * Groups four course-list callbacks into one packed struct for native code. The marshaler passes
 * each delegate as a function pointer, so the field order fixes each callback's slot.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger
{
    public delegate void CourseAppendedEventHandle(IntPtr course);

    public delegate void CourseRemovedEventHandle(IntPtr course);

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelCourseMangerEvent
    {
        /// <summary>
        /// Every delegate assigned to these fields must stay referenced while native code may still
        /// call it.
        /// </summary>
        public CourseAppendedEventHandle CourseAppendedCallback;

        public CourseRemovedEventHandle CourseRemovedCallback;

        public AllCourseRemovedEventHandle AllCourseRemovedCallback;

        public SequenceChangedEventHandle SequenceChangedCallback;
    }
}
