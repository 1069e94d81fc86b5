using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    public delegate void CourseExportorProgessChangedEventHandle(int taskid, float progress);

    /// <summary>
    /// Native form of the export-completed callback; the description is an ANSI pointer.
    /// </summary>
    public delegate void CourseExportorExportCompletedEventHandle(int taskid, [MarshalAs(UnmanagedType.I1)] bool suc, IntPtr errordescription);

    /// <summary>
    /// Callback table handed to CreateCourseExportor; field order must match the native table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelCourseExportorEvent
    {
        public CourseExportorProgessChangedEventHandle CourseExportorProgessChanged;
        public CourseExportorExportCompletedEventHandle CourseExportorExportCompleted;
    }
}
