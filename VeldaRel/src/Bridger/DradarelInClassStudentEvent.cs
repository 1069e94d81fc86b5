/*
 * Declares the int-returning callbacks that native in-class student code invokes, and gathers one
 * of each into a sequential, Pack = 1 table for native code; all strings and objects arrive as raw
 * IntPtr values.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public delegate int InClassStateChangedEventHandle(IntPtr inclassStudent, IntPtr inclassGuid, DradarelInClassState state, int code, IntPtr errorDescription);

    public delegate int InClassQuestionBeginEventHandle(IntPtr student, IntPtr questionSubactivityGuid, IntPtr question, int answer);

    /// <summary>
    /// Unlike the begin callback, this one adds a result code and an error-description pointer.
    /// </summary>
    public delegate int InClassQuestionEndEventHandle(IntPtr student, IntPtr questionSubactivityGuid, IntPtr questionGuid, int code, IntPtr errorDescription);

    /// <summary>
    /// Field order must match the native student callback table; callbacks must stay referenced
    /// while registered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInClassStudentEvent
    {
        public InClassStateChangedEventHandle InClassStateChangedCallback;

        public InClassQuestionBeginEventHandle InClassQuestionBeginCallback;

        public InClassQuestionEndEventHandle InClassQuestionEndCallback;
    }
}
